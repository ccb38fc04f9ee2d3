using UnityEngine;
using BelviMex.AnimationManager;
using BelviMex.CoreClasses;

namespace BbhGame
{
    /// <summary>
    /// What one animal of a hunt did and earned: filled by its BbhAnimalFsm when it spawns and when
    /// it dies, collected in the hunt's kill report lists, and read back by the kill cam and the
    /// hunt report screen.
    /// </summary>
    public class AnimalKillReport
    {
        public AnimalKillReport()
        {
            KillCollider = HitColliderType.None;
            KillStreakMultiplier = 1f;
            RackIndex = -1;
        }

        #region Animal

        public BbhAnimalFsm AnimalFsm { get; set; }
        public AnimalData.AnimalInfo AnimalInfo { get; set; }
        public bool IsBonusAnimal { get; set; }
        public bool IsSpecialAnimal { get; set; }

        /// <summary>
        /// Which antler set the animal carried, or -1 when it has none.
        /// </summary>
        public int RackIndex { get; set; }
        public int RackSize { get; set; }
        public float Weight { get; set; }
        public int HealthTotal { get; set; }

        #endregion

        #region Kill

        public bool WasKilled { get; set; }
        public bool bIsRecord { get; set; }
        public int HealthRemaining { get; set; }
        public HitColliderType KillCollider { get; set; }
        public float Distance { get; set; }
        public float KillStreakMultiplier { get; set; }

        /// <summary>
        /// The death clip the animal played, replayed by the kill cam.
        /// </summary>
        public LgAnimationBank.AnimationSettings DeathAnim { get; set; }

        /// <summary>
        /// Worked out when asked, with the same test the animal uses to pick its death clip: it
        /// faces left when its model points away from the hunt's right-hand target. False when the
        /// animal or the target is gone.
        /// </summary>
        public bool bFacingLeft
        {
            get
            {
                bool bLeft = false;
                if (AnimalFsm != null && Bbh.HuntModeFsm != null)
                {
                    GameObject target = Bbh.HuntModeFsm.GetRightTarget();
                    GameObject animalGo = AnimalFsm.GetAnimalGo();
                    if (target != null && animalGo != null)
                    {
                        GameObject model = LgBaseClass.GameObjectFindChild(animalGo, "FbxObject");
                        if (model != null)
                        {
                            bLeft = Vector3.Dot(model.transform.forward, target.transform.position) <= 0f;
                        }
                    }
                }
                return bLeft;
            }
        }

        #endregion

        #region Score

        public int Score { get; set; }
        public int RackScore { get; set; }
        public int WeightScore { get; set; }
        public int DistanceScore { get; set; }

        #endregion
    }
}
