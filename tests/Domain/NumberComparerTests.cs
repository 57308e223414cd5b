using ProductionControl.Domain.Entities.MethodologicalMaterials.RevisionObjectTypeCatalog;
using Xunit;

namespace ProductionControl.Tests.Domain
{
    public class NumberComparerTests
    {
        [Fact]
        public void ComparesSegmentsAsNumbers()
        {
            Assert.True(new NumberComparer().Compare("1.2.10", "1.2.9") > 0);
        }
    }
}
