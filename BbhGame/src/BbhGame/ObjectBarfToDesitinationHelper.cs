using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
    /// <summary>
    /// The "collect" effect: when Barf is set it spits Count copies of its template (coins, jugs,
    /// xp stars) out around itself, then flies each one to TargetDestination and removes it there.
    /// Done turns true once the last copy has arrived.
    /// </summary>
    public class ObjectBarfToDesitinationHelper : MonoBehaviour
    {
        /// <summary>
        /// Where the copies fly to, such as the currency icon of the HUD. With none set they
        /// gather back on this object.
        /// </summary>
        public GameObject TargetDestination;
        /// <summary>
        /// The object copied for each piece; the first child when none is set. It stays hidden.
        /// </summary>
        public GameObject Template;
        /// <summary>
        /// How far from this object a piece lands when it is spat out.
        /// </summary>
        public float BarfRadius = 0.15f;
        public float BarfSeconds = 0.3f;
        public float FlySeconds = 0.5f;
        /// <summary>
        /// Gap between two pieces leaving, so they arrive one after another.
        /// </summary>
        public float SecondsBetweenPieces = 0.03f;

        private int _Count = 1;
        private bool _bBarf = false;
        private bool _bDone = false;
        private float _Clock = 0f;
        private List<Piece> _Pieces = new List<Piece>();

        private class Piece
        {
            public GameObject Go;
            public Vector3 Start;
            public Vector3 Scatter;
            public float StartTime;
        }

        /// <summary>
        /// Number of pieces for the next barf, at least 1.
        /// </summary>
        public int Count
        {
            get { return _Count; }
            set { _Count = Mathf.Max(1, value); }
        }

        /// <summary>
        /// Setting true starts a barf of Count pieces; setting false drops any pieces in flight.
        /// </summary>
        public bool Barf
        {
            get { return _bBarf; }
            set
            {
                if (value)
                {
                    StartBarf();
                }
                else
                {
                    ClearPieces();
                    _bBarf = false;
                }
            }
        }

        /// <summary>
        /// True once every piece of the last barf has reached the destination.
        /// </summary>
        public bool Done
        {
            get { return _bDone; }
        }

        private void StartBarf()
        {
            ClearPieces();
            _bBarf = true;
            _bDone = false;
            _Clock = 0f;

            GameObject template = Template;
            if (template == null && transform.childCount > 0)
            {
                template = transform.GetChild(0).gameObject;
            }

            // With nothing to copy there is nothing to fly, so the effect counts as done.
            if (template == null)
            {
                _bDone = true;
                return;
            }
            template.SetActive(false);

            for (int i = 0; i < _Count; i++)
            {
                Piece piece = new Piece();
                piece.Go = Object.Instantiate(template) as GameObject;
                piece.Go.transform.parent = transform;
                piece.Go.transform.localRotation = Quaternion.identity;
                piece.Go.transform.localScale = template.transform.localScale;
                piece.Go.transform.position = transform.position;
                piece.Go.SetActive(true);
                piece.Start = transform.position;
                piece.Scatter = transform.position + new Vector3(LgRandom.RandomFloat(-BarfRadius, BarfRadius), LgRandom.RandomFloat(-BarfRadius, BarfRadius), 0f);
                piece.StartTime = i * SecondsBetweenPieces;
                _Pieces.Add(piece);
            }
        }

        void Update()
        {
            if (!_bBarf || _bDone)
            {
                return;
            }

            _Clock += Time.deltaTime;
            Vector3 destination = (TargetDestination != null) ? TargetDestination.transform.position : transform.position;

            bool bAllArrived = true;
            for (int i = 0; i < _Pieces.Count; i++)
            {
                Piece piece = _Pieces[i];
                if (piece.Go == null)
                {
                    continue;
                }

                float t = _Clock - piece.StartTime;
                if (t < BarfSeconds)
                {
                    // Spat out: eases from the origin to its scatter point.
                    float f = Mathf.Clamp01(t / BarfSeconds);
                    piece.Go.transform.position = Vector3.Lerp(piece.Start, piece.Scatter, f * (2f - f));
                    bAllArrived = false;
                }
                else if (t < BarfSeconds + FlySeconds)
                {
                    // Flies on: speeds up from the scatter point towards the destination.
                    float f = Mathf.Clamp01((t - BarfSeconds) / FlySeconds);
                    piece.Go.transform.position = Vector3.Lerp(piece.Scatter, destination, f * f);
                    bAllArrived = false;
                }
                else
                {
                    Object.Destroy(piece.Go);
                    piece.Go = null;
                }
            }

            if (bAllArrived)
            {
                _Pieces.Clear();
                _bDone = true;
            }
        }

        void OnDisable()
        {
            // Pieces still flying when the effect is hidden are dropped and the effect counts as
            // finished, so nothing waits on it for ever.
            if (_bBarf && !_bDone)
            {
                ClearPieces();
                _bDone = true;
            }
        }

        private void ClearPieces()
        {
            for (int i = 0; i < _Pieces.Count; i++)
            {
                if (_Pieces[i].Go != null)
                {
                    Object.Destroy(_Pieces[i].Go);
                }
            }
            _Pieces.Clear();
        }
    }
}
