/*
 * Defines the JSON-backed shape of hunt spawn data, nested from hunts down to single spawn points.
 * There is a list of hunt instances, and each one names its animal types and holds a sequence of
 * deployment phases. Each phase holds deployments, each deployment holds spawns, and each spawn
 * holds a pool of candidate animals, two delays and a path of positions with facing directions.
 * Every property reads or writes one key in the underlying JSON dictionary and returns a fixed
 * default, such as false, 0 or an empty string, when the key is absent.
 */
using UnityEngine;

using BelviMex.CoreClasses;

namespace BbhGame
{
	public class HuntInstance : LgBaseClass
	{
		public class AllHuntInfo : LgJsonDictionary
		{
			public LgJsonArray<HuntInstanceData> Hunts
			{
				get { return GetNode<LgJsonArray<HuntInstanceData>>("Hunts"); }
				set { SetValue<LgJsonArray<HuntInstanceData>>("Hunts", value); }
			}
		}

		public class HuntInstanceData : LgJsonDictionary
		{
			/// <summary>
			/// HuntData.GetAssetsList walks this list to decide which animal prefabs to load.
			/// </summary>
			public LgJsonArray<AnimalType> AnimalTypes
			{
				get { return GetNode<LgJsonArray<AnimalType>>("AnimalTypes"); }
				set { SetNode<LgJsonArray<AnimalType>>("AnimalTypes", value); }
			}

			public string Name
			{
				get { return GetValue<string>("Name", string.Empty); }
				set { SetValue<string>("Name", value); }
			}

			public LgJsonArray<DeploymentPhase> DeploymentPhases
			{
				get { return GetNode<LgJsonArray<DeploymentPhase>>("DeploymentPhases"); }
				set { SetValue<LgJsonArray<DeploymentPhase>>("DeploymentPhases", value); }
			}
		}

		public class DeploymentPhase : LgJsonDictionary
		{
			public bool IsStart
			{
				get { return GetValue<bool>("IsStart", false); }
				set { SetValue<bool>("IsStart", value); }
			}

			public bool Shuffle
			{
				get { return GetValue<bool>("Shuffle", false); }
				set { SetValue<bool>("Shuffle", value); }
			}

			public LgJsonArray<DeploymentData> Deployments
			{
				get { return GetNode<LgJsonArray<DeploymentData>>("Deployments"); }
				set { SetValue<LgJsonArray<DeploymentData>>("Deployments", value); }
			}
		}

		public class DeploymentData : LgJsonDictionary
		{
			public string Name
			{
				get { return GetValue<string>("Name", string.Empty); }
				set { SetValue<string>("Name", value); }
			}

			public bool IsSpecial
			{
				get { return GetValue<bool>("IsSpecial", false); }
				set { SetValue<bool>("IsSpecial", value); }
			}

			public LgJsonArray<SpawnData> Spawns
			{
				get { return GetNode<LgJsonArray<SpawnData>>("Spawns"); }
				set { SetValue<LgJsonArray<SpawnData>>("Spawns", value); }
			}
		}

		public class SpawnData : LgJsonDictionary
		{
			public string Name
			{
				get { return GetValue<string>("Name", string.Empty); }
				set { SetValue<string>("Name", value); }
			}

			public bool IsBonusAnimal
			{
				get { return GetValue<bool>("IsBonusAnimal", false); }
				set { SetValue<bool>("IsBonusAnimal", value); }
			}

			public bool IsSpecialAnimal
			{
				get { return GetValue<bool>("IsSpecialAnimal", false); }
				set { SetValue<bool>("IsSpecialAnimal", value); }
			}

			public LgJsonArray<AnimalType> RandomAnimals
			{
				get { return GetNode<LgJsonArray<AnimalType>>("RandomAnimals"); }
				set { SetValue<LgJsonArray<AnimalType>>("RandomAnimals", value); }
			}

			public float DelayBefore
			{
				get { return GetValue<float>("DelayBefore", 0f); }
				set { SetValue<float>("DelayBefore", value); }
			}

			public float DelayAfter
			{
				get { return GetValue<float>("DelayAfter", 0f); }
				set { SetValue<float>("DelayAfter", value); }
			}

			public LgJsonArray<PathNode> PathNodes
			{
				get { return GetNode<LgJsonArray<PathNode>>("PathNodes"); }
				set { SetValue<LgJsonArray<PathNode>>("PathNodes", value); }
			}

			/// <summary>
			/// Draws an index from LgRandom.RandomInt with bounds 0 and Count minus 1, then returns
			/// that entry of the pool.
			/// </summary>
			public AnimalType GetRandomAnimal()
			{
				int randomAnimal = LgRandom.RandomInt(0, RandomAnimals.Count - 1);
				return RandomAnimals[randomAnimal];
			}

			/// <summary>
			/// Meant for spawns that carry a single fixed animal. A pool of any other size trips
			/// the debug assertion, and the first entry is returned either way.
			/// </summary>
			public AnimalType GetOnlyAnimal()
			{
				DebugAssert(RandomAnimals.Count == 1, "Expecting only 1 animal in the spawn for this node: " + Name);
				return RandomAnimals[0];
			}
		}

		/// <summary>
		/// Position and direction are stored under the short keys P and F, and both fall back to
		/// Vector3.zero when absent.
		/// </summary>
		public class PathNode : LgJsonDictionary
		{
			public Vector3 Position
			{
				get { return GetValue<Vector3>("P", Vector3.zero); }
				set { SetValue<Vector3>("P", value); }
			}

			public Vector3 Forward
			{
				get { return GetValue<Vector3>("F", Vector3.zero); }
				set { SetValue<Vector3>("F", value); }
			}
		}
	}
}
