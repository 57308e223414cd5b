namespace ProductionControl.Local
{
    /// <summary>
    /// One violation row read back from the sheet. Id matches it to the act's row; XlsxRowApply
    /// copies the rest.
    /// </summary>
    internal sealed class XlsxImportRow
    {
        internal string Id, Description, Norm, Category, Recommendation, Deadline, Responsible, RiskLevel, ObjectId, RepeatGroup;
        internal bool Critical, HasLogicFields;
    }
}
