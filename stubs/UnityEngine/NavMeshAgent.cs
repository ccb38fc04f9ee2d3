// Stand-in for UnityEngine.NavMeshAgent: walks its object in a straight line to the destination at its speed (there is no navigation mesh to route around).
using System;

namespace UnityEngine
{
	public class NavMeshAgent : Behaviour
	{
		[NonSerialized] private Vector3 _Destination;
		[NonSerialized] private bool _bHasPath;
		[NonSerialized] private bool _bStopped;

		public float acceleration { get; set; } = 8f;
		public float angularSpeed { get; set; } = 120f;
		public bool autoBraking { get; set; } = true;
		public float baseOffset { get; set; }
		public float radius { get; set; } = 0.5f;
		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }

		internal override bool _bWantsTick
		{
			get { return true; }
		}

		public bool hasPath
		{
			get { return _bHasPath; }
		}

		/// <summary>Straight-line distance left to the destination (0 without a path).</summary>
		public float remainingDistance
		{
			get { return _bHasPath ? Vector3.Distance(transform.position, _Destination) : 0f; }
		}

		public bool SetDestination(Vector3 target)
		{
			_Destination = target;
			_bHasPath = true;
			_bStopped = false;
			return true;
		}

		/// <summary>Halts the agent where it is.</summary>
		public void Stop()
		{
			_bStopped = true;
		}

		internal override void _Tick(float deltaTime)
		{
			if (!_bHasPath || _bStopped || !_bEnabled || (object)_GameObject == null || !_GameObject.activeInHierarchy)
			{
				return;
			}
			Transform t = transform;
			Vector3 to = _Destination - t.position;
			float distance = to.magnitude;
			float step = speed * deltaTime;
			if (distance <= Math.Max(step, 1e-4f))
			{
				t.position = _Destination;
				return;
			}
			Vector3 dir = to * (1f / distance);
			t.position = t.position + dir * step;
			Vector3 flat = new Vector3(dir.x, 0f, dir.z);
			if (flat.sqrMagnitude > 1e-6f)
			{
				t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(flat), angularSpeed * deltaTime);
			}
		}
	}
}
