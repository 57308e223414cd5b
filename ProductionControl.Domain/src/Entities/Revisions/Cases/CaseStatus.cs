namespace ProductionControl.Domain.Entities.Revisions.Cases
{
    /// <summary>
    /// Ok is 0 and is therefore the default for an unset case status. ViolationEliminated marks a
    /// case that describes the elimination.
    /// </summary>
    public enum CaseStatus
    {
        /// <summary>
        /// Нарушения не было в целом случае
        /// </summary>
        Ok = 0,
        /// <summary>
        /// В случае произошло нарушение
        /// </summary>
        Violation = 1,
        /// <summary>
        /// В данном случае описание устранения последствий нарушения
        /// </summary>
        ViolationEliminated = 2
    }
}
