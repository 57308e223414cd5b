/*
 * Document file attached to a case, addressed on disk by its Guid and extension.
 */
using System;

namespace ProductionControl.Domain.Entities.Revisions.Cases
{
    public class ConfirmingDocument : EntityBase<Guid>
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public int UniqueHashCode { get; set; }

        public string RelativePath
        {
            get
            {
                // Gives the Guid in its default hyphenated form followed by "." and the Extension.
                return string.Format("{0}.{1}", Id, Extension);
            }
        }
    }
}
