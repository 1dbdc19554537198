/*
 * Declares a container of collections whose add, delete and typed insert operations each have a
 * matching permission check, plus a test of which collection types it may hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;
using ALLATO.FileSystem;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using System;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities
{
	public interface ICollectionsCollection : ICollectionsProvider, IDocumentProvider, INotifyPropertyChanged
	{
		bool CanModifyCollections { get; }
		bool CanAddCollection(ICollection argItem);
		bool CanDeleteCollection(ICollection argItem);

		/// <summary>
		/// With the defaults, argReferencePoint is null and argInsertBeforeReference is true.
		/// </summary>
		void AddCollection(ICollection argCollection, 
						   ICollection argReferencePoint = null, 
						   bool argInsertBeforeReference = true);

		void DeleteCollection(ICollection argCollection);

		bool CanInsertNewCollection<T>(ICollectionCreationParameters args)
			where T : class, ICollection;
		/// <summary>
		/// T must be a class implementing ICollection; CanInsertNewCollection&lt;T&gt; takes the
		/// same parameters object so the check can come first.
		/// </summary>
		T InsertNewCollection<T>(ICollectionCreationParameters args,
								 ICollection argReferencePoint = null,
								 bool argInsertBeforeReference = true)
			where T : class, ICollection;

		bool CanContainCollection(Type argCollectionType);
	}
}
