/*
 * Lists four revision kinds, numbered 0 to 3, each carrying a Russian display name through the
 * Name attribute.
 */
namespace ProductionControl.Domain.Entities.Revisions
{
    /// <summary>
    /// Тип проверки
    /// </summary>
    public enum RevisionType
    {
        [Name("Целевая")]
        Targeted = 0,
        [Name("Комплексная")]
        Complex = 1,
        [Name("Плановая")]
        Planned = 2,
        [Name("Внеплановая")]
        NotPlanned = 3
    }
}
