/*
 * Loads per-animal trophy tuning keyed by animal type and rolls concrete trophy instances from it.
 * CreateAnimalInstance picks a rack value from the animal's distribution and draws a size scalar.
 * It then interpolates weight between the tier's minimum and maximum, asks AnimalData for hit
 * points and scores the result through CalcPointValue. Init must run first.
 */
using System.Collections.Generic;
using BelviMex.CoreClasses;
using BbhGame;
using System;
using LitJson;
using UnityEngine;

namespace BbhGame
{
	public class TrophyExtendedData : LgBaseClass
	{
		public class TrophyExtendedInfo : LgJsonParamsDictionary
		{
			public string UniqueId
			{
				get { return GetValue<string>( "UniqueId", string.Empty ); }
				set { SetValue<string>( "UniqueId", value ); }
			}

			public AnimalType Animal
			{
				get { return GetValue<AnimalType>( "Animal", AnimalType.None ); }
				set { SetValue<AnimalType>( "Animal", value ); }
			}

			public string RackDistribution
			{
				get { return GetValue<string>( "RackDistribution", string.Empty ); }
				set { SetValue<string>( "RackDistribution", value ); }
			}

			/// <summary>
			/// Held as text; CreateAnimalInstance reads one entry per tier from it through
			/// GetIndexedFloatValue.
			/// </summary>
			public string LbsMin
			{
				get { return GetValue<string>( "LbsMin", string.Empty ); }
				set { SetValue<string>( "LbsMin", value ); }
			}

			public string LbsMax
			{
				get { return GetValue<string>( "LbsMax", string.Empty ); }
				set { SetValue<string>( "LbsMax", value ); }
			}
		}	

		public class AnimalInstance
		{
			public AnimalType Animal;
			public int Rack;
			public float Lbs;
			public float SizeScalar;
			public int Hps;
			public int PointValue;
			public int Tier;

			public AnimalInstance( AnimalType animal, int tier )
			{
				Animal = animal;
				Tier = tier;
			}
		}


		//---------------------------------------------
		//	Private Stuffs
		//---------------------------------------------
		static Dictionary<AnimalType, TrophyExtendedInfo> _AllInfoById = null;
		
		//---------------------------------------------
		//	Public Stuffs
		//---------------------------------------------
		public static AnimalInstance CreateAnimalInstance( AnimalType animal, int tier )
		{
			// The tier is decremented before being stored and used as an index, so tier 1 reads
			// index 0 of LbsMin and LbsMax.
			--tier;

			AnimalInstance aInst = new AnimalInstance( animal, tier );

			// If the assert does not stop execution, an animal with no row makes the indexer below
			// throw KeyNotFoundException.
			DebugAssert( _AllInfoById.ContainsKey( animal ), "Cant locate animal: " + animal, (int)LgMainLog.MajorEvents.GameLoop );

			TrophyExtendedInfo info = _AllInfoById[animal];
			int[] rackPossibilities = info.GetAsIntArray( "RackDistribution" );
			aInst.Rack = rackPossibilities[LgRandom.RandomInt( 0, rackPossibilities.Length-1 )];

			aInst.SizeScalar = LgRandom.RandomFloatDistrib1();
			aInst.Lbs = LgMath.InterpOnType( LgMath.InterpType.InterpolatePowerInOut1, info.GetIndexedFloatValue( "LbsMin", tier ),
										info.GetIndexedFloatValue( "LbsMax", tier ), aInst.SizeScalar );
			// Weight is rounded to one decimal place; for example, 123.46 becomes 123.5.
			aInst.Lbs = (float)Math.Round( aInst.Lbs, 1 );
			aInst.Hps = AnimalData.GetAnimalByType( animal ).GetHpsForTier( tier, aInst.SizeScalar );

			aInst.PointValue = CalcPointValue( aInst );

			return aInst;
		}

		public static int CalcPointValue( AnimalInstance aInst )
		{
			int points = 0;

			// Base points come from one tunable chosen by trophy class, checked monster first,
			// then big, then normal. The size bonus is added next, and the rack multiplier is
			// applied last. Example: base 100, SizeScalar 0.5 and Points_SizeMatters 2 add 25,
			// giving 125; a rack of 4 gives a factor of 1.4 and 175 points.
			if ( AnimalData.IsMonsterTrophy( aInst.Animal ) )
			{
				points = Bbh.GameTunables.GetValue<int>( "Points_MonsterTrophy" );
			}
			else if ( AnimalData.IsBigTrophy( aInst.Animal ) )
			{
				points = Bbh.GameTunables.GetValue<int>( "Points_BigTrophy" );
			}
			else
			{
				points = Bbh.GameTunables.GetValue<int>( "Points_NormalTrophy" );
			}

			points += Mathf.RoundToInt( points * (aInst.SizeScalar / Bbh.GameTunables.GetValue<float>( "Points_SizeMatters" )) );

			// Each rack point adds ten percent, since the factor is 1 + Rack * 10 / 100.
			float adjustedByRack = (float)aInst.Rack * 10f;
			adjustedByRack = 1 + ( adjustedByRack / 100f );
			points = Mathf.RoundToInt( points * adjustedByRack );

			return points;
		}

		public static void Init()
		{
			_AllInfoById = new Dictionary<AnimalType, TrophyExtendedInfo>();

			LgSerializedXls.DictionarySheet sheet = Bbh.XlsData.GetDictionarySheet( "TrophyExtendedData", "UniqueId" );
			Assert( sheet != null, "TrophyExtendedData sheet is missing from xls data?!", (int)LgMainLog.MajorEvents.GameLoop );

			string[] ids = sheet.GetKeys();
			for ( int i=0; i < ids.Length; ++i )
			{
				TrophyExtendedInfo info = sheet.GetRow<TrophyExtendedInfo>( ids[i] );
				// Keyed by the Animal column rather than the row id, so two rows for the same
				// animal make Add throw.
				_AllInfoById.Add( info.Animal, info );
			}
		}
	}
}
