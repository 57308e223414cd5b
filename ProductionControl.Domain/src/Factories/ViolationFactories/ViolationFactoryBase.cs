/*
 * Holds the entity factory that derived violation factories use to create violations.
 */
using ProductionControl.Domain.Entities.Revisions.Cases;

namespace ProductionControl.Domain.Factories.ViolationFactories
{
	public abstract class ViolationFactoryBase
	{
		protected readonly IEntityFactory Factory;

		protected ViolationFactoryBase(IEntityFactory factory)
		{
			Factory = factory;
		}
	}
}
