/*
 * Keeps an ordered set of selected variants and one current variant for a collection, guarded by a
 * read/write lock, and raises collection and property change events when they change. Every public
 * selection call builds a candidate list and hands it to SetSelectionAndCurrent, which wraps it in
 * a SelectAction. That action either runs at once or goes through the inherited Do so that it can
 * be undone. SelectAction keeps only candidates that are in the collection's GetAllVariants and
 * not disposed, and sorts them into collection order. A CollectionWatcher maps stack, image and
 * variant changes in the collection to variant changes, so the selection drops removed variants
 * and re-sorts after moves or resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Threading;
using GARTARO.ResharperAnnotations;
using static ALLATO.Framework.Log;
using ICollection = ALLATO.Core.ModelEntities.ICollection;
using Stack = ALLATO.Core.ModelEntities.Internals.Stack;

namespace ALLATO.Core
{
	/// <summary>
	/// Exposes the selection as an IList. Insert and the indexer setter throw
	/// NotSupportedException. Add and Clear go through the undoable Select and SelectNone paths,
	/// while Remove and RemoveAt edit the set directly.
	/// </summary>
	public sealed class SelectedVariantCollection : UndoBase, IList<IVariant>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the selected variants in collection order once a SelectAction has rebuilt it.
		/// Remove, RemoveAt and the watcher's Remove path edit it without re-sorting.
		/// </summary>
		[NotNull]
		private readonly ListSet<IVariant> m_selectedVariantsListSet = new ListSet<IVariant>();

		/// <summary>
		/// Guards the selected set, m_current, m_oldCurrent and m_lastSelectionTime. Events are
		/// raised only after it is released.
		/// </summary>
		private readonly IReadWriteLockable StateReadWriteLock = LockFactory.DefaultInstance.CreateReadWriteLock();

		/// <summary>
		/// Property name passed to PropertyChanged whenever the current variant changes.
		/// </summary>
		public const string CurrentProperty = "Current";

		/// <summary>
		/// SelectAction reads GetAllVariants from this collection. SelectFirst, SelectLast and
		/// SelectAll cast it to ICollection to reach its stacks. It is set to null on release.
		/// </summary>
		public ISimpleCollection Collection { get; set; }

		#region CollectionWatcher

		/// <summary>
		/// Built from the collection cast to ICollection. Its three events are unhooked and the
		/// watcher disposed in ReleaseManagedResources.
		/// </summary>
		private CollectionWatcher Watcher { get; set; }

		/// <summary>
		/// Raised once per selected variant that is dropped because it left the collection. It
		/// fires after the lock is released and before the Current and Reset notifications.
		/// </summary>
		public event EventHandler<VariantEventArgs> VariantRemoved;

		public SelectedVariantCollection(ISimpleCollection argCollection, ALLATO.Core.UndoSupport.IUndoManager argUndoManager)
		{
			Collection = argCollection;
			UndoManager = argUndoManager;

			// The `as` cast yields null when the collection is not an ICollection.
			Watcher = new CollectionWatcher(argCollection as ICollection);
			Watcher.VariantsChanged += OnVariantsChanged;
			Watcher.ImagesChanged += OnImagesChanged;
			Watcher.StacksChanged += OnStacksChanged;
		}

		private void NotifyVariantRemoved(IVariant argVariant)
		{
			// Copying the delegate to a local before the null check keeps a handler removed on
			// another thread from causing a null invocation.
			EventHandler<VariantEventArgs> variantRemovedEvent = VariantRemoved;

			if (variantRemovedEvent != null)
			{
				variantRemovedEvent(this, new VariantEventArgs(argVariant));
			}
		}

		/// <summary>
		/// Turns stack changes into variant changes by expanding each stack's image into its
		/// variants. Add is ignored because a new variant cannot already be in the selection, which
		/// only keeps variants found in the collection.
		/// </summary>
		private void OnStacksChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
		{
			switch (argEventArgs.Action)
			{
				case NotifyCollectionChangedAction.Add:
					break;
				case NotifyCollectionChangedAction.Move:
					// Move is built with the changed-items constructor, so the variants appear as
					// NewItems. OnVariantsChanged's Move case looks there.
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, RetrieveVariantsFromStacks(argEventArgs.OldItems), argEventArgs.NewStartingIndex, argEventArgs.OldStartingIndex));
					break;
				case NotifyCollectionChangedAction.Remove:
					// Stacks whose image is null contribute no variants, so removing only such
					// stacks gives an empty Remove that changes nothing.
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, RetrieveVariantsFromStacks(argEventArgs.OldItems)));
					break;
				case NotifyCollectionChangedAction.Replace:
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, RetrieveVariantsFromStacks(argEventArgs.NewItems), RetrieveVariantsFromStacks(argEventArgs.OldItems)));
					break;
				case NotifyCollectionChangedAction.Reset:
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					break;
			}
		}

		/// <summary>
		/// Works as OnStacksChanged does, but takes the variants of each image directly, with no
		/// null-image filter.
		/// </summary>
		private void OnImagesChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
		{
			switch (argEventArgs.Action)
			{
				case NotifyCollectionChangedAction.Add:
					break;
				case NotifyCollectionChangedAction.Move:
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, RetrieveVariantsFromImages(argEventArgs.OldItems), argEventArgs.NewStartingIndex, argEventArgs.OldStartingIndex));
					break;
				case NotifyCollectionChangedAction.Remove:
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, RetrieveVariantsFromImages(argEventArgs.OldItems)));
					break;
				case NotifyCollectionChangedAction.Replace:
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, RetrieveVariantsFromImages(argEventArgs.NewItems), RetrieveVariantsFromImages(argEventArgs.OldItems)));
					break;
				case NotifyCollectionChangedAction.Reset:
					OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					break;
			}
		}

		/// <summary>
		/// Common sink for variant, image and stack changes. Only Move, Replace, Remove and Reset
		/// can alter the selection.
		/// </summary>
		private void OnVariantsChanged(object argSender, NotifyCollectionChangedEventArgs argEventArgs)
		{
			NotifyCollectionChangedAction action = argEventArgs.Action;
			switch (action)
			{
				case NotifyCollectionChangedAction.Add:
					break;
				case NotifyCollectionChangedAction.Move:
				{
					// If any moved variant is selected, the current state is re-applied with no
					// undo. SelectAction then re-sorts the set into the new collection order. One
					// hit is enough, hence the return.
					foreach (IVariant newVariant in argEventArgs.NewItems)
					{
						if (Contains(newVariant))
						{
							SetSelectionAndCurrent(Current, ToArray(), true);
							return;
						}
					}

					break;
				}
				case NotifyCollectionChangedAction.Replace:
					// Incoming variants of a Replace are never added to the selection.
					var variantsToDeselect = new List<IVariant>();
					// Any outgoing item that is selected is passed to the Remove case, which
					// deselects it.
					foreach (IVariant oldVariant in argEventArgs.OldItems)
					{
						if (Contains(oldVariant))
						{
							variantsToDeselect.Add(oldVariant);
						}
					}
					if (variantsToDeselect.Count > 0)
					{
						OnVariantsChanged(argSender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, variantsToDeselect));
					}
					break;
				// Removes the outgoing variants from the set under the write lock and picks a new
				// current if the old one went. Events are raised after the lock is released.
				case NotifyCollectionChangedAction.Remove:
				{
					var selectedVariants = new List<IVariant>();
					bool changeCurrent = false;

					using (CreateDisposableStateWriteLock())
					{
						// The position is taken before removal, so the replacement current is
						// whatever slides into that slot. For [A,B,C] with current B at index 1:
						// removing B gives [A,C], and index 1 yields C. Removing B and C gives
						// [A], and index 1 clamps to 0, yielding A.
						int currentIndex = m_selectedVariantsListSet.IndexOf(m_current);

						foreach (IVariant item in argEventArgs.OldItems)
						{
							// Only variants that were actually selected are collected, so
							// VariantRemoved and the Reset below fire only for real losses.
							if (m_selectedVariantsListSet.Remove(item))
							{
								selectedVariants.Add(item);
							}
						}

						if (m_current != null)
						{
							// If no variants left selected, unselect current.
							if (m_selectedVariantsListSet.Count == 0)
							{
								m_current = null;
								changeCurrent = true;
							}
							else if (!m_selectedVariantsListSet.Contains(m_current))
							{
								currentIndex = MathHelper.Clamp(currentIndex, 0, m_selectedVariantsListSet.Count - 1);
								m_current = m_selectedVariantsListSet[currentIndex];
								changeCurrent = true;
							}
						}
					}

					foreach (var variant in selectedVariants)
					{
						NotifyVariantRemoved(variant);
					}

					if (changeCurrent)
					{
						NotifyPropertyChanged(CurrentProperty);
					}

					if (selectedVariants.Count > 0)
					{
						// A Reset is raised rather than a Remove, even for a single variant.
						NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					}
					break;
				}
				case NotifyCollectionChangedAction.Reset:
					// Re-applies the same current and selection with no undo. SelectAction drops
					// variants that are gone or disposed and re-sorts the rest.
					SetSelectionAndCurrent(argNewCurrent: Current, argNewSelection: ToArray(), argNoUndo: true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Stacks with a null image are skipped. Cast throws InvalidCastException if an item is not
		/// a Stack.
		/// </summary>
		private List<IVariant> RetrieveVariantsFromStacks(IEnumerable argStacks)
		{
			var variants =
				from s in argStacks.Cast<Stack>()
				where s.Image != null
				from v in s.Image.Variants
				select v;
			return variants.ToList();
		}

		private List<IVariant> RetrieveVariantsFromImages(IEnumerable argImages)
		{
			var variants =
				from i in argImages.Cast<IImage>()
				from v in i.Variants
				select v;
			return variants.ToList();
		}

		#endregion

		#region Selection and current
		/// <summary>
		/// Setting null while anything is selected clears the selection through SelectNone. Setting
		/// a variant adds it to the present selection and makes it current.
		/// </summary>
		public IVariant Current
		{
			get
			{
				using (CreateDisposableStateReadLock())
				{
					return m_current;
				}
			}
			set
			{
				// After SelectNone, m_current is null, so the equality check below ends a null
				// assignment.
				if (value == null && Count > 0)
				{
					SelectNone();
				}

				if (m_current == value)
				{
					return;
				}

				// Example: with selection [A,B] and current A, setting C passes current C and
				// selection [A,B,C].
				var previousSelection = new List<IVariant>(this);

				if (!previousSelection.Contains(value))
				{
					previousSelection.Add(value);
				}

				SetSelectionAndCurrent(value, previousSelection.ToArray());
			}
		}

		private IVariant m_current;
		private IVariant m_oldCurrent;
		private DateTime m_lastSelectionTime;

		/// <summary>
		/// The current variant as it was just before the most recent change that passed the change
		/// check in SetSelectionAndCurrent, or before the latest SelectUndoable.
		/// </summary>
		public IVariant OldCurrent
		{
			get
			{
				using (CreateDisposableStateReadLock())
				{
					return m_oldCurrent;
				}
			}
		}

		public void Unselect(params IVariant[] argVariants)
		{
			Unselect(argVariants, false);
		}

		/// <summary>
		/// Removes the first occurrence of each given variant from a copy of the selection. The
		/// current is kept only if it is still in the copy. Otherwise null is passed, and
		/// SelectAction makes the first remaining array entry current.
		/// </summary>
		public void Unselect(IVariant[] argVariants, bool argNoUndo)
		{
			var oldSelection = new List<IVariant>(this);
			IVariant selectedVariant = Current;

			foreach (IVariant variant in argVariants)
			{
				oldSelection.Remove(variant);
			}

			var newCurrent = oldSelection.Contains(selectedVariant) ? selectedVariant : null;

			SetSelectionAndCurrent(newCurrent, oldSelection.ToArray(), argNoUndo);
		}

		public void SelectOnly(params IVariant[] argVariants)
		{
			SelectOnly(false, argVariants);
		}

		/// <summary>
		/// Null entries are dropped, and an empty or null input leaves the selection untouched
		/// rather than clearing it. The present current is kept if it is among the new variants;
		/// otherwise the first new variant becomes current.
		/// </summary>
		internal void SelectOnly(bool argNoUndo, params IVariant[] argVariants)
		{
			if (argVariants == null)
			{
				return;
			}

			IVariant[] variants = argVariants.Where(v => v != null).ToArray();
			if (!variants.Any())
			{
				return;
			}

			IVariant newCurrent;
			using (CreateDisposableStateReadLock())
			{
				if (m_current != null && Array.IndexOf(variants, m_current) > -1)
				{
					newCurrent = m_current;
				}
				else
				{
					newCurrent = variants.Length > 0 ? variants[0] : null;
				}
			}

			SetSelectionAndCurrent(newCurrent, variants, argNoUndo);
		}

		public void SelectFirst()
		{
			// A stack holds one image in this version.
			var stacks = (Collection as ICollection)?.Stacks;
			// Does nothing if the collection is not an ICollection, has no stacks, or its first
			// stack has no image or no variants. Only variant 0 of that image is selected.
			if (stacks != null && stacks.Count > 0)
			{
				var image = stacks[0].Image;
				if (image != null && image.Variants.Count > 0)
				{
					SelectOnly(image.Variants[0]);
				}
			}
		}

		/// <summary>Selects the last stack's image, as SelectFirst does the first one.</summary>
		public void SelectLast()
		{
			var stacks = (Collection as ICollection)?.Stacks;
			if (stacks != null && stacks.Count > 0)
			{
				// Same checks as SelectFirst, applied to the last stack.
				var image = stacks[stacks.Count - 1].Image;
				if (image != null && image.Variants.Count > 0)
				{
					SelectOnly(image.Variants[0]);
				}
			}
		}

		/// <summary>
		/// With more than one variant selected, the selection is kept and its first entry, in
		/// collection order, becomes current. With one or none, the selection is replaced by the
		/// first stack's first variant.
		/// </summary>
		public void SelectSlideShowFirst()
		{
			var previousSelection = new List<IVariant>(this);

			if (previousSelection.Count > 1)
			{
				SetSelectionAndCurrent(previousSelection[0], previousSelection.ToArray());
			}
			else
			{
				SelectFirst();
			}
		}

		/// <summary>
		/// Appends the given variants to the present selection and keeps the current. Null entries
		/// and variants not in the collection are dropped later, in SetSelectionAndCurrentInternal.
		/// </summary>
		public void Select(params IVariant[] argVariants)
		{
			var previousSelection = new List<IVariant>(this);

			previousSelection.AddRange(argVariants);
			SetSelectionAndCurrent(m_current, previousSelection.ToArray());
		}

		public void SelectUndoable(IVariant argVariant)
		{
			// Unlike SetSelectionAndCurrent, this records the old current and the time without
			// first checking that anything will change.
			using (CreateDisposableStateWriteLock())
			{
				m_oldCurrent = m_current;
				LastSelectionTime = DateTime.Now;
			}

			// With three arguments this binds to the constructor that adds one variant, so
			// argVariant is added to the selection and the current is kept unless it resolves to
			// null. The action goes through the undo manager, so the change can be undone.
			var action = new SelectAction(this, m_current, argVariant);
			Do(action);
		}

		/// <summary>
		/// Adds a variant and set it as the current selection.
		/// </summary>
		/// <param name="argVariant">
		/// The variant.
		/// </param>
		/// <param name="argNoUndo">
		/// If true, no undo is performed
		/// </param>
		public void SelectAndSetAsPrimary(IVariant argVariant, bool argNoUndo = false)
		{
			// The variant is appended only if missing, and the call passes it as the new current.
			var previousSelection = new ListSet<IVariant>(this);

			if (!previousSelection.Contains(argVariant))
			{
				previousSelection.Add(argVariant);
			}

			SetSelectionAndCurrent(argVariant, previousSelection.ToArray(), argNoUndo);
		}

		public void SelectNone()
		{
			SelectNone(false);
		}

		/// <summary>
		/// Passes an empty selection and a null current, so SelectAction has no candidate to fall
		/// back to and the current stays null.
		/// </summary>
		internal void SelectNone(bool argNoUndo)
		{
			SetSelectionAndCurrent(null, new IVariant[] { }, argNoUndo);
		}

		/// <summary>
		/// Builds a fresh selection of every variant not filtered out by the collection, stack by
		/// stack. Null stacks and stacks with no image are skipped.
		/// </summary>
		public void SelectAll()
		{
			var stacks = (Collection as ICollection)?.Stacks;
			if (stacks == null)
			{
				return;
			}

			var variantsToSelect = new List<IVariant>();

			foreach (IImagesStack stack in stacks)
			{
				if (stack == null)
				{
					continue;
				}

				// Stacks that are collapsed don't give visual feedback to the user
				bool isStackCollapsed = !stack.Expanded;
				bool stackSelected = false;
				bool stackImageSelected = false;

				if (stack.Image != null)
				{
					foreach (IImage image in new[] { stack.Image })
					{
						foreach (IVariant variant in image.Variants)
						{
							if (!stackSelected && variant != null && !Collection.IsVariantFilteredOut(variant))
							{
								variantsToSelect.Add(variant);
								// For a collapsed stack this flag turns true after the first
								// visible variant, so only that one is taken. For an expanded
								// stack it stays false and every visible variant is taken.
								// Example: visible V1 and V2 give [V1] when collapsed and [V1,V2]
								// when expanded.
								stackSelected = isStackCollapsed;
							}
						}

						if (!stackImageSelected)
						{
							stackImageSelected = isStackCollapsed;
						}
					}
				}
			}

			// The current is passed unchanged. If it is still in the collection and not disposed,
			// SelectAction adds it back even when the filter excluded it.
			SetSelectionAndCurrent(Current, variantsToSelect.ToArray());
		}

		/// <summary>
		/// Local time of the last recorded selection change. The private setter takes no lock; both
		/// callers hold the write lock when they set it.
		/// </summary>
		public DateTime LastSelectionTime
		{
			get
			{
				using (CreateDisposableStateReadLock())
				{
					return m_lastSelectionTime;
				}
			}
			private set
			{
				m_lastSelectionTime = value;
			}
		}

		/// <summary>
		/// One undoable selection change. Do captures the owner's state before applying the new
		/// one, and Undo re-applies that captured state.
		/// </summary>
		private sealed class SelectAction : UndoableAction
		{
			[NotNull]
			private readonly SelectedVariantCollection m_owner;
			private readonly IVariant m_variantAddedToSelection;
			private readonly IVariant m_newCurrent;
			private readonly IVariant[] m_newSelection;
			private IVariant m_oldCurrent;
			private IVariant[] m_oldSelection;

			/// <summary>
			/// With this constructor m_variantAddedToSelection is null, so Do replaces the whole
			/// selection with argNewSelection.
			/// </summary>
			public SelectAction([NotNull] SelectedVariantCollection argOwner, IVariant argNewCurrent, params IVariant[] argNewSelection)
			{
				m_owner = argOwner;

				m_newCurrent = argNewCurrent;
				m_newSelection = argNewSelection;
			}

			/// <summary>
			/// The cast selects the array constructor with a null array. Do then takes the add-one
			/// path, which unions the present selection with argVariantAddedToSelection.
			/// </summary>
			public SelectAction([NotNull] SelectedVariantCollection argOwner, IVariant argNewCurrent, IVariant argVariantAddedToSelection) : this(argOwner, argNewCurrent, (IVariant[])null)
			{
				m_variantAddedToSelection = argVariantAddedToSelection;
			}

			public override string Name => Localizer.Current.GetChangeSelectionActionName;

			/// <summary>
			/// The old state is captured again on every Do, so a redo after an undo records the
			/// state that the undo left behind.
			/// </summary>
			public override void Do()
			{
				bool changedCurrent = false;
				bool collectionReset = false;

				m_oldCurrent = m_owner.m_current;
				m_oldSelection = new List<IVariant>(m_owner).ToArray();

				if (m_variantAddedToSelection == null)
				{
					SetSelectionAndCurrent(m_newCurrent, m_newSelection, out changedCurrent, out collectionReset);

					if (changedCurrent)
					{
						m_owner.NotifyPropertyChanged(CurrentProperty);
					}

					if (collectionReset)
					{
						m_owner.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					}
				}
				else
				{
					SetSelectionAndCurrent(m_newCurrent, out changedCurrent, out collectionReset);
					if (changedCurrent)
					{
						m_owner.NotifyPropertyChanged(CurrentProperty);
					}
					if (collectionReset)
					{
						// This path raises Add naming only the added variant, where the
						// full-replace path raises Reset.
						m_owner.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, m_variantAddedToSelection));
					}
				}
			}

			/// <summary>
			/// Restores through the full-replace path. An old current that has since been disposed
			/// or removed becomes null there, and the first surviving old entry becomes current
			/// instead.
			/// </summary>
			public override void Undo()
			{
				bool changedCurrent = false;
				bool collectionReset = false;

				SetSelectionAndCurrent(m_oldCurrent, m_oldSelection, out changedCurrent, out collectionReset);
				if (changedCurrent)
				{
					m_owner.NotifyPropertyChanged(CurrentProperty);
				}
				if (collectionReset)
				{
					m_owner.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}
			}

			/// <summary>
			/// Full-replace path. If the collection yields no variant list, it logs, leaves the
			/// state unchanged and reports no change through both flags.
			/// </summary>
			private void SetSelectionAndCurrent([CanBeNull] IVariant argNewCurrent, [CanBeNull] IVariant[] argNewSelection, out bool argSendNotificationCurrentChanged, out bool argSendNotificationCollectionReset)
			{
				using (m_owner.CreateDisposableStateWriteLock())
				{
					IReadOnlyList<IVariant> variantList = NullHelper.SafeGetChild(m_owner.Collection, c => c.GetAllVariants());
					if (variantList == null)
					{
						argSendNotificationCurrentChanged = false;
						argSendNotificationCollectionReset = false;
						LogLineAndDebugFail(TraceLevel.Error, TraceTag.General, "SetSelectionAndCurrent failed, GetAllVariants returned null");
						return;
					}

					var newSelectionCandidates = new List<IVariant>(argNewSelection ?? new IVariant[] { });
					List<IVariant> newSelection = SetSelectionAndCurrentInternal(
						argNewCurrent: ref argNewCurrent,
						argVariantList: variantList,
						argNewSelectionCandidates: newSelectionCandidates,
						argSendNotificationCurrentChanged: out argSendNotificationCurrentChanged,
						argSendNotificationCollectionReset: out argSendNotificationCollectionReset);

					// When neither the ordered selection nor the current changed, the owner's
					// state is left exactly as it was.
					if (!(argSendNotificationCollectionReset || argSendNotificationCurrentChanged))
					{
						return;
					}

					if (argSendNotificationCollectionReset)
					{
						// The set is rebuilt only when the ordered contents differ. The current is
						// still assigned below when only it changed.
						m_owner.m_selectedVariantsListSet.Clear();
						m_owner.m_selectedVariantsListSet.AddRange(newSelection);
					}

					m_owner.m_current = argNewCurrent;

					// When no valid current is left, the first element of the caller's array that
					// is in the new selection becomes current, not the first element of the sorted
					// selection.
					if ((m_owner.m_current == null) && (newSelection.Count != 0))
					{
						// First always finds a match here: with a null current, every entry of
						// newSelection came from argNewSelection.
						m_owner.m_current = argNewSelection.First(newSelection.Contains);
						argSendNotificationCurrentChanged = true;
					}
				}
			}

			/// <summary>
			/// Add-one path. It works like the full-replace overload, but inserts one variant
			/// instead of rebuilding the set.
			/// </summary>
			private void SetSelectionAndCurrent([CanBeNull] IVariant argNewCurrent, out bool argSendNotificationCurrentChanged, out bool argSendNotificationCollectionReset)
			{
				using (m_owner.CreateDisposableStateWriteLock())
				{
					IReadOnlyList<IVariant> variantList = NullHelper.SafeGetChild(m_owner.Collection, c => c.GetAllVariants());
					if (variantList == null)
					{
						argSendNotificationCurrentChanged = false;
						argSendNotificationCollectionReset = false;
						LogLineAndDebugFail(TraceLevel.Error, TraceTag.General, "SetSelectionAndCurrent failed, GetAllVariants returned null");
						return;
					}

					// A copy of the present selection with the added variant appended to the end,
					// unless it is already selected.
					var newSelectionCandidates = m_owner.Union(new[] { m_variantAddedToSelection }).ToList();

					var newSelection = SetSelectionAndCurrentInternal(
						argNewCurrent: ref argNewCurrent,
						argVariantList: variantList,
						argNewSelectionCandidates: newSelectionCandidates,
						argSendNotificationCurrentChanged: out argSendNotificationCurrentChanged,
						argSendNotificationCollectionReset: out argSendNotificationCollectionReset);

					if (!(argSendNotificationCurrentChanged || argSendNotificationCollectionReset))
					{
						return;
					}

					if (argSendNotificationCollectionReset)
					{
						// The added variant goes in at its position in the sorted new selection,
						// and the other entries of the set are left as they are.
						int newSelectedVariantIndex = newSelection.IndexOf(m_variantAddedToSelection);
						m_owner.m_selectedVariantsListSet.Insert(newSelectedVariantIndex, m_variantAddedToSelection);
					}

					m_owner.m_current = argNewCurrent;

					// If no valid current is left, the added variant becomes current.
					if (m_owner.m_current == null)
					{
						m_owner.m_current = m_variantAddedToSelection;
						argSendNotificationCurrentChanged = true;
					}
				}
			}

			/// <summary>
			/// Filters and orders candidates against the collection, and reports what changed. For
			/// collection [A,B,C,D] and candidates [D,B,X], the indices found are 3 and 1. Sorting
			/// gives [B,D], and one candidate is logged as missing. argNewCurrent is nulled if it
			/// is disposed or not in the collection; otherwise it is added to the candidates so
			/// that the current is always selected.
			/// </summary>
			private List<IVariant> SetSelectionAndCurrentInternal(
					[CanBeNull] ref IVariant argNewCurrent,
					IReadOnlyList<IVariant> argVariantList,
					List<IVariant> argNewSelectionCandidates,
					out bool argSendNotificationCurrentChanged,
					out bool argSendNotificationCollectionReset)
			{
				var variantIndexDictionary = new Dictionary<IVariant, int>();
				for (int i = 0; i < argVariantList.Count; ++i)
				{
					// If a variant occurred twice in the list, its later index would win.
					variantIndexDictionary[argVariantList[i]] = i;
				}

				if (argNewCurrent != null && argNewCurrent.IsDisposed)
				{
					argNewCurrent = null;
				}

				if (argNewCurrent != null && !variantIndexDictionary.ContainsKey(argNewCurrent))
				{
					argNewCurrent = null;
				}

				if (argNewCurrent != null && !argNewSelectionCandidates.Contains(argNewCurrent))
				{
					argNewSelectionCandidates.Add(argNewCurrent);
				}

				int numCandidates = argNewSelectionCandidates.Count;
				int numMatchesInCollection = 0;

				var newSelectionIndexList = new List<int>();
				if (numCandidates > 0)
				{
					for (int i = 0; i < numCandidates; ++i)
					{
						IVariant candidate = argNewSelectionCandidates[i];
						int collectionIndex;
						if (candidate != null && variantIndexDictionary.TryGetValue(candidate, out collectionIndex))
						{
							numMatchesInCollection++;

							// Only add non-disposed variants
							if (!candidate.IsDisposed)
							{
								newSelectionIndexList.Add(collectionIndex);
							}
						}
					}
				}
				newSelectionIndexList.Sort();

				var newSelection = newSelectionIndexList.Select(i => argVariantList[i]).ToList();

				// Null candidates are also counted here as not being in the collection.
				if (numCandidates - numMatchesInCollection > 0)
				{
					LogLine(TraceLevel.Error, TraceTag.SelectionUndo, "Can't select {0} variants - they are not in the collection",  numCandidates - numMatchesInCollection);
				}

				// Compared with order, so a pure reordering counts as a change and the set gets
				// rebuilt in collection order.
				argSendNotificationCollectionReset = m_owner.HasSelectionChanged(newSelection, true);
				// Also true when the current stays null but the selection is non-empty, so that
				// the caller's fallback assigns one.
				argSendNotificationCurrentChanged = m_owner.m_current != argNewCurrent || (m_owner.m_current == null && newSelection.Any());

				return newSelection;
			}
		}

		/// <summary>
		/// Order-insensitive check used only for the early exit in SetSelectionAndCurrent.
		/// </summary>
		private bool HasSelectionOrCurrentChanged(IVariant argNewCurrent, IList<IVariant> argNewSelection)
		{
			return (argNewCurrent != Current || HasSelectionChanged(argNewSelection, false));
		}

		/// <summary>
		/// A count difference is always a change. Without order, the check is membership; with
		/// order, it is pairwise reference identity. [A,B] against [B,A] is unchanged without order
		/// and changed with it.
		/// </summary>
		private bool HasSelectionChanged(IList<IVariant> argNewSelection, bool argInvolveOrder)
		{
			if (argNewSelection.Count != m_selectedVariantsListSet.Count)
			{
				return true;
			}

			if (!argInvolveOrder)
			{
				return argNewSelection.Any(v => !m_selectedVariantsListSet.Contains(v));
			}

			for (int i = 0; i < m_selectedVariantsListSet.Count; ++i)
			{
				if (!ReferenceEquals(m_selectedVariantsListSet[i], argNewSelection[i]))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Sets the current selection as the current selection state, and posts an undo if if differs from the current selection state.
		/// </summary>
		/// <param name="argNoUndo">
		/// If true, no undo is performed
		/// </param>
		private void SetSelectionAndCurrent(IVariant argNewCurrent, IVariant[] argNewSelection, bool argNoUndo = false)
		{
			using (CreateDisposableStateWriteLock())
			{
				// With argNoUndo the change check is skipped, so re-sorting calls from the watcher
				// always run.
				if (!argNoUndo && !HasSelectionOrCurrentChanged(argNewCurrent, argNewSelection))
				{
					// Nothing to be done, let's do an early out.
					return;
				}

				m_oldCurrent = m_current;
				LastSelectionTime = DateTime.Now;
			}

			// The write lock is released before the action runs, because the action takes the same
			// lock itself.
			var action = new SelectAction(this, argNewCurrent, argNewSelection);
			if (argNoUndo)
			{
				// Runs immediately without passing through the inherited Do.
				action.Do();
			}
			else
			{
				Do(action);
			}
 		}
		#endregion

		#region IList<IVariant>
		public int IndexOf(IVariant argItem)
		{
			using (CreateDisposableStateReadLock())
			{
				return m_selectedVariantsListSet.IndexOf(argItem);
			}
		}

		void IList<IVariant>.Insert(int argIndex, IVariant argItem)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Edits the set directly, with no undo and no update of the current, then raises Reset.
		/// </summary>
		void IList<IVariant>.RemoveAt(int argIndex)
		{
			using (CreateDisposableStateWriteLock())
			{
				m_selectedVariantsListSet.RemoveAt(argIndex);
			}

			NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public IVariant this[int argIndex]
		{
			get
			{
				using (CreateDisposableStateReadLock())
				{
					return m_selectedVariantsListSet[argIndex];
				}
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Goes through Select, so the addition is undoable and a variant not in the collection is
		/// dropped.
		/// </summary>
		void ICollection<IVariant>.Add(IVariant argItem)
		{
			Select(argItem);
		}

		void ICollection<IVariant>.Clear()
		{
			SelectNone();
		}

		/// <summary>
		/// Null is reported as not selected rather than passed to the set.
		/// </summary>
		public bool Contains(IVariant argItem)
		{
			using (CreateDisposableStateReadLock())
			{
				return argItem != null && m_selectedVariantsListSet.Contains(argItem);
			}
		}

		/// <summary>
		/// The index is clamped to Count, and the length to the array length and to Count minus the
		/// index. Copying always starts from the first selected variant. For Count 5, array length
		/// 10 and index 2, three variants are copied into slots 2 to 4.
		/// </summary>
		public void CopyTo(IVariant[] argArray, int argArrayIndex)
		{
			using (CreateDisposableStateReadLock())
			{
				argArrayIndex = Math.Min(m_selectedVariantsListSet.Count, argArrayIndex);

				int elementsToCopy = Math.Min(argArray.Length, m_selectedVariantsListSet.Count - argArrayIndex);
				if (elementsToCopy > 0)
				{
					m_selectedVariantsListSet.CopyTo(0, argArray, argArrayIndex, elementsToCopy);
				}
			}
		}

		/// <summary>
		/// Returns a snapshot taken under the read lock, so later selection changes do not affect
		/// it.
		/// </summary>
		public IVariant[] ToArray()
		{
			using (CreateDisposableStateReadLock())
			{
				var variants = new IVariant[m_selectedVariantsListSet.Count];
				m_selectedVariantsListSet.CopyTo(variants, 0);
				return variants;
			}
		}

		/// <summary>
		/// Enumerates this collection while the read lock is held.
		/// </summary>
		public List<IVariant> ToList()
		{
			using (CreateDisposableStateReadLock())
			{
				return new List<IVariant>(this);
			}
		}

		public int Count => m_selectedVariantsListSet.Count;

		bool ICollection<IVariant>.IsReadOnly => false;

		/// <summary>
		/// Direct edit with no undo and no update of the current. Reset is raised only if the
		/// variant was present.
		/// </summary>
		bool ICollection<IVariant>.Remove(IVariant argItem)
		{
			bool result;

			using (CreateDisposableStateWriteLock())
			{
				result = m_selectedVariantsListSet.Remove(argItem);
			}

			if (result)
			{
				NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}

			return result;
		}

		public IEnumerator<IVariant> GetEnumerator()
		{
			return m_selectedVariantsListSet.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region INotifyCollectionChanged
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			CollectionChanged.RaiseEvent(this, e);
		}
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		/// <summary>
		/// Disposing the returned object releases the read lock.
		/// </summary>
		private IDisposable CreateDisposableStateReadLock()
		{
			return StateReadWriteLock.LockDisposable(LockType.Read);
		}

		/// <summary>
		/// Disposing the returned object releases the write lock.
		/// </summary>
		private IDisposable CreateDisposableStateWriteLock()
		{
			return StateReadWriteLock.LockDisposable(LockType.Write);
		}

		/// <summary>
		/// The handlers are unhooked before the watcher is disposed, so no further collection
		/// events reach this instance.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			if (Watcher != null)
			{
				Watcher.VariantsChanged -= OnVariantsChanged;
				Watcher.ImagesChanged -= OnImagesChanged;
				Watcher.StacksChanged -= OnStacksChanged;

				Watcher.Dispose();
				Watcher = null;
			}

			Collection = null;

			base.ReleaseManagedResources();
		}
	}
}
