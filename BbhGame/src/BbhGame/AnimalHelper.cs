using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// Sits on an animal model ("FbxObject") and holds what the prefab author wires up for it:
    /// hit colliders, antler sets, tier textures and the two skin materials. It also swaps the
    /// model between them: opaque while alive, see-through while fading, a short flash when hit and
    /// the greyed "missed" look in the hunt report.
    /// </summary>
    public class AnimalHelper : MonoBehaviour
    {
        /// <summary>
        /// Opaque skin used while the animal is fully visible.
        /// </summary>
        public Material DiffuseMaterial;
        /// <summary>
        /// See-through copy of the skin, used while CurrentAlpha is below 1.
        /// </summary>
        public Material AlphaMaterial;
        /// <summary>
        /// Skin flashed for HitFlashSeconds when a bullet lands; none means no flash.
        /// </summary>
        public Material HitMaterial;
        /// <summary>
        /// Skin of an animal the player let get away; none tints the diffuse skin grey instead.
        /// </summary>
        public Material MissedMaterial;
        public float HitFlashSeconds = 0.1f;

        /// <summary>
        /// One texture per tier (index = tier), also looked up by name from the Animals sheet.
        /// </summary>
        public Texture[] Textures = new Texture[0];
        public Collider[] MyColliders = new Collider[0];
        /// <summary>
        /// Point above the animal the health bar follows.
        /// </summary>
        public GameObject HealthbarTarget;

        [SerializeField]
        private GameObject[] _MyAntlers = new GameObject[0];
        [SerializeField]
        private Vector3 _Scale = Vector3.one;

        private float _CurrentAlpha = 1f;
        private bool _bMissed = false;
        private float _HitFlashLeft = 0f;

        /// <summary>
        /// Antler sets from smallest to biggest; at most one is shown.
        /// </summary>
        public GameObject[] MyAntlers
        {
            get { return _MyAntlers; }
        }

        /// <summary>
        /// Local scale the model is given when it spawns.
        /// </summary>
        public Vector3 Scale
        {
            get { return _Scale; }
        }

        /// <summary>
        /// 1 is fully visible and uses the opaque skin; anything lower switches to the see-through
        /// skin with that alpha.
        /// </summary>
        public float CurrentAlpha
        {
            get { return _CurrentAlpha; }
            set
            {
                _CurrentAlpha = Mathf.Clamp01(value);
                if (AlphaMaterial != null)
                {
                    AlphaMaterial.SetColor("_Color", new Color(1f, 1f, 1f, _CurrentAlpha));
                }
                ApplyMaterial();
            }
        }

        public void EnableColliders(bool bEnable)
        {
            for (int i = 0; i < MyColliders.Length; i++)
            {
                if (MyColliders[i] != null)
                {
                    MyColliders[i].enabled = bEnable;
                }
            }
        }

        /// <summary>
        /// Flashes the hit skin; Update puts the normal skin back.
        /// </summary>
        public void SetHitMaterial()
        {
            if (HitMaterial != null && !_bMissed)
            {
                _HitFlashLeft = HitFlashSeconds;
                SetMaterial(HitMaterial);
            }
        }

        public void UseMissedMaterial(bool bMissed)
        {
            _bMissed = bMissed;
            _HitFlashLeft = 0f;
            if (MissedMaterial == null && DiffuseMaterial != null)
            {
                DiffuseMaterial.SetColor("_Color", bMissed ? Color.grey : Color.white);
            }
            ApplyMaterial();
        }

        void Update()
        {
            if (_HitFlashLeft > 0f)
            {
                _HitFlashLeft -= Time.deltaTime;
                if (_HitFlashLeft <= 0f)
                {
                    ApplyMaterial();
                }
            }
        }

        /// <summary>
        /// Puts the skin that the current state calls for on every renderer of the model.
        /// </summary>
        private void ApplyMaterial()
        {
            Material material = DiffuseMaterial;
            if (_bMissed && MissedMaterial != null)
            {
                material = MissedMaterial;
            }
            else if (_CurrentAlpha < 1f && AlphaMaterial != null)
            {
                material = AlphaMaterial;
            }

            if (material != null)
            {
                SetMaterial(material);
            }
        }

        private void SetMaterial(Material material)
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material = material;
            }
        }
    }
}
