/*
 * Removes entities from both an in-memory collection and its repository, collection first.
 * RemoveAllWhere takes a ToList snapshot of the matches so the collection can be changed while
 * removing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProductionControl.Domain.Repositories;

namespace ProductionControl.Domain.Extensions
{
	public static class RepositoryExtensions
	{
		public static void RemoveAllWhere<TSourceEntity, TSourceIdentiy>(this IRepository<TSourceEntity, TSourceIdentiy> repository,
			ICollection<TSourceEntity> collection,
			Func<TSourceEntity, bool> predicate) where TSourceEntity : class
		{
			foreach (var item in collection.Where(predicate).ToList()) 
				Remove(repository, collection, item);
		}

		public static void Remove<TSourceEntity, TSourceIdentiy>(this IRepository<TSourceEntity, TSourceIdentiy> repository,
			ICollection<TSourceEntity> collection,
			TSourceEntity entity) where TSourceEntity : class
		{
			collection.Remove(entity);
			repository.Remove(entity);
		}
	}
}
