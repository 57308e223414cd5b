/*
 * Enumerates the report and document forms the system works with, numbered 0 through 9, each
 * carrying its full Russian form title in a Name attribute for display.
 */
namespace ProductionControl.Domain.Entities.Reports
{
    /// <summary>
    /// Every member has an explicit number, so stored or serialized values stay stable if members
    /// are reordered, and adding a form with the next free number leaves existing values unchanged.
    /// </summary>
    public enum ReportType
    {
        [Name("Форма графика выполнения проверок")]
        RevisionSchedule = 0,
        [Name("Форма акта комплексной проверки состояния промышленной безопасности, охраны труда и окружающей среды 3, 4 этапа контроля")]
        ComplexRevision = 1,
        [Name("Форма акта целевой проверки состояния промышленной безопасности, охраны труда и окружающей среды 3, 4 этапа контроля")]
        TargetedRevision = 2,
        [Name("Форма постановления о приостановке работ (эксплуатации оборудования) на объектах ООО «TaldeRa»")]
        WorkSuspension = 3,
        [Name("Форма информации об организации производственного контроля, предоставляемая филиалом ООО «TaldeRa» в территориальный орган Ростехнадзора")]
        FromBranchToRostehnadzor = 4,
        /// <summary>
        /// Members 5 to 8 are forms passed upward between levels, from sector to branch
        /// subdivision, then to the production control service and the chief engineer.
        /// </summary>
        [Name("Форма информации о производственном контроле, предоставляемая непосредственным руководителем объекта руководителю структурного подразделения Филиала")]
        FromSectorToBranchSubdivisionManager = 5,
        [Name("Форма информации о производственном контроле, предоставляемая руководителем структурного подразделения филиала в службу ПБ, ОТ и ОС филиала")]
        FromBranchSubdivisionToProductionControlService = 6,
        [Name("Форма информации о производственном контроле, предоставляемая специалистом ответственным за осуществление ПК в службу ПБ, ОТ и ОС Филиала")]
        FromProductionControlSpecialistToBranchProductionControlService = 7,
        [Name("Форма информации о производственном контроле, предоставляемая руководителем службы ПБ, ОТ и ОС Главному инженеру филиала ООО «TaldeRa»")]
        FromProductionControlServiceManagerToChiefEngineer = 8,
        [Name("Программа проверки")]
        VerificationProgram = 9,
    }
}
