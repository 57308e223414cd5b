/*
 * Lists a revision's three states, Planned, InProgress and Completed, numbered 0 to 2, each with a
 * Russian display name.
 */
namespace ProductionControl.Domain.Entities.Revisions
{
    /// <summary>
    /// Статус проверки
    /// </summary>
    public enum RevisionStatus
    {
        [Name("Запланирована")]
        Planned = 0,
        [Name("Выполняется")]
        InProgress = 1,
        [Name("Выполнена")]
        Completed = 2
    }
}
