/*
 * A photo attached to a case, whose file name is its Guid followed by the value of Type as the
 * extension.
 */
using System;

namespace ProductionControl.Domain.Entities.Revisions.Cases
{
    public class Photo : EntityBase<Guid>
    {
        public string Type { get; set; }

        public string Comment { get; set; }

        public string RelativePath
        {
            get
            {
                return String.Format("{0}.{1}", Id, Type);
            }
        }
    }
}
