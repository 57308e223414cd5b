/*
 * Reflection and expression helpers that synchronise entity collections and single properties and
 * make shallow clones. Collection Modify matches items by Id. Property Modify compiles a getter
 * expression and builds the setter from it with CreateAssignExpression. Shallow cloning copies
 * every settable property but copies generic collections into new lists, so the clone and the
 * source never share those collection instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ProductionControl.Domain.Entities;
using ProductionControl.Domain.Repositories;
using ProductionControl.Domain.Services.ModifyServices;

namespace ProductionControl.Domain.Extensions
{
	public static class EntityExtensions
	{
		/// <summary>
		/// Synchronises the target with the source by Id; an item with the default Id is new and
		/// matches only itself. Source items with a new Id are added as the same instances. Items
		/// whose Id matches are updated only if a modify service is given. Target items missing
		/// from the source are removed, and they are also removed from the repository if one is
		/// given.
		/// </summary>
		public static void Modify<TEntity, TIdentity>(
			this ICollection<TEntity> entitiesTarget,
			ICollection<TEntity> entitiesSourse,
			IEntityModifyService<TEntity> entityModifyService = null,
			IRepository<TEntity, TIdentity> repository = null)
			where TEntity : EntityBase<TIdentity>, new()
		{
			if (entitiesSourse == null)
			{
				// A null source empties the target without touching the repository.
				entitiesTarget.Clear();
				return;
			}

			Func<TEntity, TEntity, bool> sameEntity = (e1, e2) => Equals(e1.Id, default(TIdentity)) ? ReferenceEquals(e1, e2) : Equals(e1.Id, e2.Id);
			foreach (var eSourse in entitiesSourse)
			{
				// The source item is the first argument, so a source item with the default Id
				// matches only itself by reference. For example, a new item with Id 0 that is not
				// already in the target is added.
				var e = entitiesTarget.FirstOrDefault(e1 => sameEntity(eSourse, e1));
				if (e == null)
					entitiesTarget.Add(eSourse);
				else if (entityModifyService != null)
					entityModifyService.Modify(e, eSourse);
			}

			entitiesTarget
				.Where(eTarget => !entitiesSourse.Where(eSourse => sameEntity(eTarget, eSourse)).Any())
				.ToList()
				.ForEach(e =>
			{
				// The Where is materialised with ToList first, so removing from entitiesTarget
				// does not disturb the enumeration.
				entitiesTarget.Remove(e);
				if (repository != null)
					repository.Remove(e);
			});
		}

		/// <summary>
		/// Runs the optional callback on the source first, then compares both values with Equals
		/// and assigns only when they differ. Both expressions are compiled on every call.
		/// </summary>
		public static void Modify<TEntity, TValue>(this TEntity entityTarget, TEntity entitySourse,
			Expression<Func<TEntity, TValue>> getPropertyFuncExpression, Action<TEntity> beforModifyProperty = null)
			where TEntity : class, new()
		{
			if (beforModifyProperty != null)
				beforModifyProperty(entitySourse);
			var getPropertyFunc = getPropertyFuncExpression.Compile();
			if (Equals(getPropertyFunc(entityTarget), getPropertyFunc(entitySourse)))
				return;
			var setPropertyFunc = getPropertyFuncExpression.CreateAssignExpression().Compile();
			setPropertyFunc(entityTarget, getPropertyFunc(entitySourse));
		}

		/// <summary>
		/// Trims the source's property before comparing, so the source is changed too. For example,
		/// target "a" and source " a " leave the source "a" and make no assignment.
		/// </summary>
		public static void ModifyAndTrim<TEntity>(this TEntity entityTarget, TEntity entitySourse,
			Expression<Func<TEntity, string>> getPropertyFuncExpression)
			where TEntity : class, new()
		{
			entityTarget.Modify(entitySourse, getPropertyFuncExpression, e => e.Trim(getPropertyFuncExpression));
		}


		/// <summary>
		/// A null value is left as it is, and any other value is replaced by its trimmed copy.
		/// </summary>
		public static void Trim<TEntity>(this TEntity entity, Expression<Func<TEntity, string>> getTargetPropertyExpression) 
			where TEntity : class, new()
		{
			var getPropertyFunc = getTargetPropertyExpression.Compile();
			var setPropertyFunc = getTargetPropertyExpression.CreateAssignExpression().Compile();

			var val = getPropertyFunc(entity);
			if (val == null)
				return;
			setPropertyFunc(entity, val.Trim());
		}

		/// <summary>
		/// The clone is created through the parameterless constructor of the static type TEntity,
		/// and only properties with a public setter are copied.
		/// </summary>
		public static TEntity ShallowCloneEntityWithNewCollectionsCreation<TEntity>(this TEntity source, Action<TEntity> cloneDependencyEntity = null) 
			where TEntity : class, new()
		{
			var entity = new TEntity();
			foreach (var property in typeof(TEntity).GetProperties().Where(p => p.GetSetMethod() != null))
			{
				var value = property.GetValue(source, null);
				// Only a non-null value whose type is generic and implements IEnumerable is copied
				// into a new List of its first generic argument. Strings and referenced entities
				// stay shared by reference.
				if (value != null && 
					property.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)) &&
					property.PropertyType.GetGenericArguments().Length > 0)
				{
					var method = typeof(Enumerable).GetMethod("ToList", BindingFlags.Static | BindingFlags.Public)
							.MakeGenericMethod(new[] { property.PropertyType.GetGenericArguments()[0] });
					value = method.Invoke(null, new[] { value });
				}
				property.SetValue(entity, value, null);
			}
			if (cloneDependencyEntity != null)
				cloneDependencyEntity(entity);
			return entity;
		}

		/// <summary>
		/// Returns null for null input. Otherwise each item is shallow-cloned into a new list.
		/// </summary>
		public static ICollection<TEntity> TryCloneCollection<TEntity>(this IEnumerable<TEntity> entities) where TEntity : class, new()
		{
			return entities == null ? null : entities.Select(e => e.ShallowCloneEntityWithNewCollectionsCreation()).ToList();
		}

		/// <summary>
		/// Returns null for a null entity. Otherwise it clones the entity and then always invokes
		/// the callback, so a callback must be given.
		/// </summary>
		public static TEntity TryShallowCloneEntityWithNewCollectionsCreation<TEntity>(this TEntity entity, Action<TEntity> cloneDependencyEntity) where TEntity : class, new()
		{
			if (entity == null)
				return null;
			var newEntity = entity.ShallowCloneEntityWithNewCollectionsCreation();
			cloneDependencyEntity(newEntity);
			return newEntity;
		}
	}
}
