namespace BbhGame
{
    /// <summary>
    /// Hit zone of an animal collider (HitColliderHelper.ColliderType, QuestData.ShotLocation
    /// column). Damage scales come from the DamageScaler_{name} tunables.
    /// </summary>
    public enum HitColliderType
    {
        None,
        Head,
        Brain,
        Neck,
        Chest,
        Heart,
        Body,
        Leg,
    }
}
