/*
 * Revision recommendation with description and optional execution deadline date.
 */
using System;

namespace ProductionControl.Domain.Entities.Revisions
{
	public class RevisionRecommendation : EntityBase<int>
	{
		public string Description { get; set; }
		public DateTime? ExecutionDeadline { get; set; }
	}
}
