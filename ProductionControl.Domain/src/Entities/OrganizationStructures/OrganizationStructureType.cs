/*
 * Lists the three kinds of organization structure unit, numbered 0 to 2, each with a Russian
 * display name.
 */
namespace ProductionControl.Domain.Entities.OrganizationStructures
{
    /// <summary>
    /// Тип структурного подразделения
    /// </summary>
    public enum OrganizationStructureType
    {
        [Name("Компания")]
        Company = 0,
        [Name("Филиал")]
        Branch = 1,
        [Name("Участок")]
        Sector = 2
    }
}
