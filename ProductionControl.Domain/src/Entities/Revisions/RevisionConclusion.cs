/*
 * Revision conclusion entity holding only a free-text description.
 */
namespace ProductionControl.Domain.Entities.Revisions
{
	public class RevisionConclusion : EntityBase<int>
	{
		public string Description { get; set; }
	}
}
