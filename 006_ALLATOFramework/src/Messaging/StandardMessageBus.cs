using System;
using ALLATO.Framework.Collections;

namespace ALLATO.Framework.Messaging
{

/// <summary>
/// Invariant for every subscriber list: its index dictionary maps each entry's Id to that entry's
/// current position and has the same count. Locks are always taken outer dictionary first, then the
/// inner list or FilteredSubscription, and an inner lock is never held while acquiring an outer
/// one.
/// </summary>
public sealed class StandardMessageBus :
    IMessageBus
{
    public StandardMessageBus()
	{
		m_subscriptions =
		    new System.Collections.Generic.Dictionary<Type, UnorderedList<Subscriber>>(20);

		// Always gains and loses a message type together with m_subscriptions, so every lookup by
		// the same type in both succeeds or fails together.
		m_subscribersIndices =
		    new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.IDictionary<System.Guid, int>>(20);

		m_filteredSubscriptions =
		    new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.IDictionary<object, FilteredSubscription>>(20);
	}

    #region IMessageBus Members

    /// <summary>
    /// The two maps are cleared under separate locks, so a concurrent caller may see unfiltered
    /// subscriptions gone while filtered ones remain.
    /// </summary>
    public void ClearAll()
    {
		lock (m_subscriptions)
		{
			m_subscriptions.Clear();
			m_subscribersIndices.Clear();
		}

		lock (m_filteredSubscriptions)
		{
			m_filteredSubscriptions.Clear();
		}
    }
    
    #endregion
    
    #region IMessageSubscribeService Members

    /**	Subscribe to messages wherein there is no concept of "filtering" by
        information contained in each specific message instance -- i.e., a "content-
        based filter" would not be applied to this subscriber; call the subscriber with
        all messages of type T posted to this message bus.
    */
    public void Subscribe<T>(IHandleMessage<T> argSubscriber)
    {
        // The outer lock keeps the check-then-create of the per-type list and index dictionary
        // atomic against other subscribers and unsubscribers.
        lock (m_subscriptions)
        {
            Type msgT = typeof(T);
            
            UnorderedList<Subscriber> subscribers;
            System.Collections.Generic.IDictionary<Guid, int> subscribersIndices;


            // If no one is subscribed to T yet, create the collections for T; if
            // the subscriber had already been subscribed, just return -- we don't
            // have to do anything.

            if (!m_subscriptions.TryGetValue(msgT, out subscribers))
            {
                subscribers =
                    new UnorderedList<Subscriber>(4);
                    
                subscribersIndices =
                    new System.Collections.Generic.Dictionary<Guid, int>(4);
                    
                m_subscriptions.Add(msgT, subscribers);
                m_subscribersIndices.Add(msgT, subscribersIndices);
            }
            else
            {
                subscribersIndices = m_subscribersIndices[msgT];
                
                // Duplicates are detected by Id, not by reference, so two objects reporting the
                // same Id count as one subscriber.
                if ( subscribersIndices.ContainsKey(argSubscriber.Id) )
                {
                    return;
                }
            }


            // Add subscriber to subscribers, and add mapping to his index;
            // we don't have to check whether he's there already or not because
            // the subscribersIndices would've found him had he been and we
            // would've returned, above.
            //
            // This is another critical section in which we write to a dictionary,
            // but don't maintain a return value for the add-by-reference; hence
            // we must lock across the two statements to ensure atomicity.
            
            lock (subscribers)
            {
	            // Add returns the slot the entry landed in; that slot is what the index dictionary
	            // must record.
	            int index = subscribers.Add(new Subscriber(argSubscriber));

                subscribersIndices.Add(argSubscriber.Id, index);
            }
        }
    }
    
    /**	Subscribe to messages of type T.  This message bus will only call back the
        subscriber if the message contains one of the keys contained in the subscriber's
        KeyFilter collection.
        
        Use this type of subscription if you need to have "content-based filter"
        support; e.g. you want the subscriber only to be called when a message is
        received that contains a particular key.
        
        \note Each message subscriber object will participate in only one keyed
        (filtered) subscription with this approach; to support subscribing several
        different sets of keys, use the multiple-key overload  of this member,
        below.
    */
    public void Subscribe<T,TKey>(IHandleKeyedMessage<T,TKey> argSubscriber)
    {
        // KeyFilter is read at this moment; Unsubscribe reads it again, so only keys still in it
        // then are removed.
        Subscribe(argSubscriber, typeof(T), argSubscriber.KeyFilter);
    }
    
    /**	Subscribe to messages of type T.  This message bus will only call back
        the subscriber if the message contains one of the keys contained in the
        argKeyFilter collection.
        
        Use this type of subscription if you need to have "content-based filter"
        support; e.g. you want the subscriber only to be called when a message is
        received that contains a particular key.
        
        \note If you need to subscribe several different subscribers to the same
        message types, but each with different sets of keys, use this multiple key
        version of Subscribe() because this will allow each subscriber to only
        subscribe once; this conserves time and space in the message bus by avoiding
        subscribing the same subscriber multiple times, if only their key filter
        sets differ.
    */
    public void Subscribe<T,TKey>(IHandleMessage<T> argSubscriber, params TKey[] argKeyFilter)
    {
        Subscribe(argSubscriber, typeof(T), argKeyFilter);
    }

    /// <summary>
    /// A null argKeyFilter throws on enumeration, and a null key throws from the dictionary. Keys
    /// are stored boxed as object, so post and subscribe keys must be Equal as objects; a boxed int
    /// 5 does not match a boxed long 5.
    /// </summary>
    private void Subscribe<TKey>(IIdentifiable argSubscriber, Type argMessageType, System.Collections.Generic.IEnumerable<TKey> argKeyFilter)
    {
        lock (m_filteredSubscriptions)
        {
			System.Collections.Generic.IDictionary<Object, FilteredSubscription>
				subscriptions;
				
			if ( !m_filteredSubscriptions.TryGetValue(argMessageType, out subscriptions) )
			{
				subscriptions =
				    new System.Collections.Generic.Dictionary<Object, FilteredSubscription>();
				    
				m_filteredSubscriptions.Add(argMessageType, subscriptions);
			}

			// An empty filter subscribes to nothing, though the per-type dictionary is still
			// created.
			foreach (TKey k in argKeyFilter)
			{
				FilteredSubscription subscription;
			    
                if ( !subscriptions.TryGetValue(k, out subscription) )
                {
                    subscription = new FilteredSubscription();

                    subscriptions.Add(k, subscription);
                }
                // There already was a subscription for this key, but, if the subscriber
                // has already subscribed for this key, don't do anything; just continue
                // to the next key.
                else if ( subscription.SubscriberIndices.ContainsKey(argSubscriber.Id) )
                {
                    continue;
                }

                // Else this subscriber hasn't subscribed to this key yet;
                // add subscriber to the subscribers collection.
                lock (subscription)
                {
                    int index = subscription.Subscribers.Add(new Subscriber(argSubscriber));

                    subscription.SubscriberIndices.Add(argSubscriber.Id, index);
                }
			}

		}
    }    
    
    /// <summary>
    /// Unsubscribing an object that was never subscribed, or a type with no subscribers, returns
    /// silently.
    /// </summary>
    public void Unsubscribe<T>(IHandleMessage<T> argSubscriber)
    {
    	lock (m_subscriptions)
		{
			Type msgT =
				typeof(T);
				
			
         // If there are no one else subscribed to this type, or, if the object had not been
			// subscribed anyway, just return.

			UnorderedList<Subscriber> subscribers;

			if (!m_subscriptions.TryGetValue(msgT, out subscribers))
			{
				return;
			}
			
			System.Collections.Generic.IDictionary<Guid, int>
				subscribersIndicies = m_subscribersIndices[msgT];

		 // Remove the subscriber from all the collections we're keeping track
		 // of, hence making it no longer subscribed for this message type.
		    
		    lock (subscribers)
		    {
				// Posting alters this list and its indices holding only the list's own lock, so
				// the index is read under that lock as well as the outer one.
				int idx;

				if ( !subscribersIndicies.TryGetValue(argSubscriber.Id, out idx) )
				{
					return;
				}

				Remove(idx, subscribers, subscribersIndicies);

             // if he was the last subscriber, remove his collection (list of subscribers
             // subscribing for this message type) from the type-to-subscribers dictionary
             // so we don't needlessly allocate memory forever, after.  Must proceed this
             // operation by removing the subscriber, first, so that handlers which try
             // to re-subscribe based on an event that's firing when the last subscriber
             // unsubscribes, will get correct results.

             if (subscribers.Count == 0)
             {
                 // Both maps drop the type together so their keys stay in step.
                 m_subscriptions.Remove(msgT);
                 m_subscribersIndices.Remove(msgT);
             }
		    }
		}
    }

    public void Unsubscribe<T,TKey>(IHandleKeyedMessage<T,TKey> argSubscriber)
    {
		// Uses the current KeyFilter, which may differ from the one seen at subscribe time.
		Unsubscribe(argSubscriber, typeof(T), argSubscriber.KeyFilter);
    }

    public void Unsubscribe<T,TKey>(IHandleMessage<T> argSubscriber, params TKey[] argKeyFilter)
    {
		Unsubscribe(argSubscriber, typeof(T), argKeyFilter);
    }

    private void Unsubscribe<TKey>(IIdentifiable argSubscriber, Type argMessageType, System.Collections.Generic.IEnumerable<TKey> argKeyFilter)
    {
        lock (m_filteredSubscriptions)
        {
            System.Collections.Generic.IDictionary<Object, FilteredSubscription>
				subscriptions;
				
            if (!m_filteredSubscriptions.TryGetValue(argMessageType, out subscriptions))
            {
                return;
            }
            
            
            // Keys with no subscription, or that this subscriber never joined, are skipped.
            foreach (TKey k in argKeyFilter)
            {
                FilteredSubscription subscription;

                if ( subscriptions.TryGetValue(k, out subscription) )
                {
                    // Because we did indeed find a filtered subscription for this
                    // key, lock him and then try to remove the object, if he was
                    // subscribed.  We don't need to check for the existence of his
                    // index in SubscriberIndices because he will have added himself
                    // to both collections at the same time and we have to lock both
                    // while adding him, so if he's in Subscribers we know he's in
                    // SubscriberIndices, and vice-versa.  If the object was in
                    // SubscriberIndices but not found in Subscribers, Remove()
                    // barfs.

                    lock (subscription)
                    {
                        // Skip to the next key if argSubscriber is not in the list
                        // of subscribers:

                        int idx;

                        if ( !subscription.SubscriberIndices.TryGetValue(argSubscriber.Id, out idx) )
                        {
                            continue;
                        }

                        // If it is in the collections, remove the object.

                        Remove(idx, subscription.Subscribers, subscription.SubscriberIndices);

                // if he was the last subscriber, remove his collection (list of subscribers
                // subscribing for this message type per key) from the message-to-subscribers
                // dictionary so we don't needlessly allocate memory forever, after.  Must
                // proceed this operation by removing the subscriber, first, so that
                // handlers which try to re-subscribe based on an event that's firing when
                // the last subscriber unsubscribes, will get correct results.

                        if (subscription.Subscribers.Count == 0)
                        {
                            subscriptions.Remove(k);
                        }

                        // If no keyed subscriptions remain for this message type,
                        // remove it from the message types-to-keyed subscriptions
                        // dictionary.
                        if (subscriptions.Count == 0)
                        {
                            m_filteredSubscriptions.Remove(argMessageType);
                        }
                    }
                }
            }

        }
    }


    /**	\brief	Remove the subscriber at index argIdx out of argSubscribers and
        argSubscriberIndices.
        
        If it's not the last subscriber to be removed, then move the last subscriber
        in argSubscribers down to the hole in the subscribers collection that we've
        made, and update their index in argSubscriberIndices, so that the mapping 
        stays valid.
    */
    private static void Remove(int argIdx, UnorderedList<Subscriber> argSubscribers, System.Collections.Generic.IDictionary<Guid, int> argSubscriberIndices)
    {
     // Remove object from all the collections we keep track of it in.

         argSubscriberIndices.Remove(argSubscribers[argIdx].Id);
         // The Id was read before RemoveAt, while argIdx still named the entry being removed.
         argSubscribers.RemoveAt(argIdx);

         // If the list still has one or more subscribers in it at positions argIdx
         // or beyond, take the first of those, moving him into the "hole" that was
         // left in 'handlers' as a result of RemoveAt(), above, remove whoever he
         // was from the indices map, update the index of the newly-moved-down
         // subscriber in the indices map, and repeat if this first subscriber was
         // null (had been garbage collected).

         if (argIdx < argSubscribers.Count)
         {
             // Example: [A,B,C,D], remove 1. D lands in slot 1 giving [A,D,C]; if D was collected
             // it is dropped too and C moves in, giving [A,C]; C's index becomes 1.
             Subscriber moved = argSubscribers[argIdx];
             while (moved.Ref.Target == null)
             {
                 argSubscriberIndices.Remove(moved.Id);
                 argSubscribers.RemoveAt(argIdx);

                 // The last candidate was collected and the hole is now at the end, so no entry
                 // needs re-indexing.
                 if (argIdx == argSubscribers.Count)
                 {
                     moved = null;
                     break;
                 }
                 moved = argSubscribers[argIdx];
             }

             if (moved != null)
             {
                 argSubscriberIndices[moved.Id] = argIdx;
             }
         }
    }

    #endregion

    #region IMessagePostService Members

    /// <summary>
    /// Routing uses the compile-time T, not the message's runtime type; a message posted as a base
    /// type reaches only subscribers of that base type. A null message is not an IKeyedMessage and
    /// goes to unfiltered subscribers only.
    /// </summary>
    public void Post<T>(T argMessage)
    {
        if ( argMessage is IKeyedMessage keyedMessage )
        {
            // The key travels as object, matching the boxed keys used at subscribe time.
            Post<T,object>(argMessage, keyedMessage.Key);
            return;
        }

        DoUnkeyedPost(argMessage);
    }

    public void Post<T,TKey>(T argMessage, TKey argKey)
    {
        // Unfiltered subscribers of T always get keyed messages too, before any filtered
        // subscriber, even when no filtered subscription exists.
        DoUnkeyedPost(argMessage);

        Type msgT =
            typeof(T);

        FilteredSubscription subscriptions;

        bool staleFilteredsubscription;

        lock (m_filteredSubscriptions)
        {
			System.Collections.Generic.IDictionary<Object, FilteredSubscription>
				subscriptionsByKey;
				
            if ( !m_filteredSubscriptions.TryGetValue(msgT, out subscriptionsByKey) )
            {
                return;
            }

            // A null key throws here, after unfiltered subscribers have already been called.
            if ( !subscriptionsByKey.TryGetValue(argKey, out subscriptions) )
            {
                return;
            }
        }

		System.Collections.Generic.List<Subscriber> validSubscribers =
			new System.Collections.Generic.List<Subscriber>();

        // We only want to remove the filtered subscription {list of subscribers
        // subscribing by this (T,T.Key)} from the
        // dictionary-of-subscribers-indexed-by-message-type-then-key when we know
        // there's no valid subscribers left, not based on what remains at the
        // end of this method, because we _also now_ go through invalidSubscribers
        // and remove subscribers who have been collected outside of any message
        // bus path, and in that case we need to take care to remove their
        // now-empty collections.

        staleFilteredsubscription = true;

        // Only this key's list is locked; the outer lock was released, so a concurrent unsubscribe
        // may detach this list from the map. That is why cleanup below looks it up again.
        lock (subscriptions)
		{
            // Hold and then remove a reference to any null subscribers
            // we find, and do it in reverse order so we don't thrash
            // the indexesBySubscriber as we go.

			UnorderedList<Subscriber> subscribers = subscriptions.Subscribers;

            // Reverse order matters: whatever RemoveAt leaves at slot i comes from a higher slot
            // already examined. Example: count 3, slot 0 collected, the entry from slot 2 moves to
            // 0 and is re-indexed as 0.
            for (int i = subscribers.Count-1; i >= 0; --i)
            {
             // For valid subscribers, hold a reference to them so they
             // can't go out of scope while we're calling the handler method.

                if (subscribers[i].Ref.Target is IHandleMessage<T>)
                {    
                    validSubscribers.Add(subscribers[i]);
                }

             // Else if this is an invalid subscriber, just remove him from
             // us, and update whoever we took his place in the collection
             // so that the indices keep up with where the objects really are.

                else
                {
                    subscriptions.SubscriberIndices.Remove(subscribers[i].Id);
                    subscribers.RemoveAt(i);

                    if (i < subscribers.Count)
                    {
                        Subscriber movedSubscriber = subscribers[i];

                        subscriptions.SubscriberIndices[movedSubscriber.Id] = i;
                    }
                }
            }
            
			// Staleness is judged before delivery; handlers may subscribe again afterward, so it
			// is only a hint to re-check.
			staleFilteredsubscription = subscribers.Count <= 0;
		}

		// Must call outside of the lock so that if he causes a new subscription
		// by this message type, there won't be a deadlock between us.  We don't
		// have to lock subscribers, now, because we're using a snapshot of his
		// state, now, and won't be doing anything repeatably interrogating
		// m_subscribersIndices!

		foreach (Subscriber s in validSubscribers)
		{
			// The target may have been collected since the snapshot, hence the null check. An
			// exception from a handler leaves Post at once, skipping the remaining handlers and
			// the cleanup below.
			IHandleMessage<T> handler = (IHandleMessage<T>)s.Ref.Target;

            if (handler != null)
            {
                handler.Handle(argMessage);
            }
        }

		// If we was a stale filtered subscription entry, do some more work after
		// delivering the messages, to make it possible to remove this empty
		// filtered subscription entry.
		
		if (!staleFilteredsubscription)
		{
			return;
		}
		
		// Look up again under the outer lock: the list may have been replaced, or refilled by a
		// handler.
		lock (m_filteredSubscriptions)
		{
			System.Collections.Generic.IDictionary<Object, FilteredSubscription>
				subscriptionsByKey;
				
            if ( !m_filteredSubscriptions.TryGetValue(msgT, out subscriptionsByKey) )
            {
                return;
            }

            FilteredSubscription futureSubscriptions;

            if ( !subscriptionsByKey.TryGetValue(argKey, out futureSubscriptions) )
            {
                return;
            }
            
            lock (futureSubscriptions)
            {
                // Re-checked under the list's lock, so an entry refilled by a handler during
                // delivery is kept.
                if (futureSubscriptions.Subscribers.Count == 0)
                {
                    subscriptionsByKey.Remove(argKey);
                }

                if (subscriptionsByKey.Count == 0)
                {
                    m_filteredSubscriptions.Remove(msgT);
                }
            }
		}
    }


    /// <summary>
    /// Same snapshot, prune, deliver outside locks, then clean up sequence as the keyed path, for
    /// the unfiltered list of T.
    /// </summary>
    void DoUnkeyedPost<T>(T argMessage)
    {
        Type msgT =
            typeof(T);

        UnorderedList<Subscriber> subscribers;
        
        System.Collections.Generic.IDictionary<Guid,int>
        	subscribersIndices;

        lock (m_subscriptions)
		{
            if ( !m_subscriptions.TryGetValue(msgT, out subscribers) )
            {
                return;
            }
            
            // Fetched under the same lock as the list, so the two belong to the same bucket.
            subscribersIndices = m_subscribersIndices[msgT];
		}


        // We only want to remove the subscriber list bucket indexed by this message
        // type out of the dictionary-of-subscriber-lists-indexed-by-message-type
        // when we know there's no valid subscribers left, not based on what remains
        // at the end of this method, because we _also now_ go through
        // invalidSubscribers and remove subscribers who have been collected due to
        // them being collected from outside of a message bus path!, and in that case
        // we need to take care to remove their now-empty container buckets.

        bool staleSubscription = true;
        System.Collections.Generic.List<Subscriber> validSubscribers =
			new System.Collections.Generic.List<Subscriber>();

		lock (subscribers)
		{
			// Hold, and then remove a reference to, any null subscribers we find,
			// and do it in reverse order so we don't thrash the subscriber indexes
			// as we go.

			for (int i = subscribers.Count-1; i >= 0; --i)
			{
				// For valid subscribers, hold a reference to them so they can't
				// go out of scope while we're calling the handler method.

				if (subscribers[i].Ref.Target is IHandleMessage<T>)
				{
					// Delivery order is the reverse of list order, and swap-removal reorders the
					// list, so no delivery order is guaranteed.
					validSubscribers.Add(subscribers[i]);
				}

				// Else if this is an invalid subscriber, just remove him from us,
				// and update whoever we took his place in the collection so that
				// the indices keep up with where the objects really are.

				else
				{
					subscribersIndices.Remove(subscribers[i].Id);
					subscribers.RemoveAt(i);

					if (i < subscribers.Count)
					{
						Subscriber movedSubscriber = subscribers[i];

						subscribersIndices[movedSubscriber.Id] = i;
					}
				}
			}
		}


		// Must call outside of the lock so that if he causes a new subscription
		// by this message type, there won't be a deadlock between us.  We don't
		// have to lock subscribers, now, because we're using a snapshot of his
		// in state, now, and won't be doing anything repeatably interrogating
		// m_subscribersIndices!

		foreach (Subscriber s in validSubscribers)
		{
			IHandleMessage<T> handler = (IHandleMessage<T>)s.Ref.Target;

			if (handler != null)
			{
				handler.Handle(argMessage);
			}

		}		


		// If we just sent the message to all invalid subscribers, dealloc his index,
		// now.  We need to do this last, after having delivered the messages, so that the
		// event subscribers who are subscribing to events because of this event firing,
		// don't get to re-subscribe only to find that their re-subscription is dealloced
		// by this code, as well!

		if (subscribers.Count == 0)
		{
            // Re-checked under both locks, because a handler may have subscribed again or the
            // bucket may have been removed and recreated.
            lock (m_subscriptions)
            {
                if ( !m_subscriptions.TryGetValue(msgT, out subscribers) )
                {
                    return;
                }
                
                lock (subscribers)
                {
                    if (subscribers.Count == 0)
                    {
                        m_subscriptions.Remove(msgT);
                        m_subscribersIndices.Remove(msgT);
                    }
                }
			}
		}
    }
    
    /**	\brief Return the number of subscribers subscribed for type T.
    */
    public int SubscribersFor<T>()
    {
        lock (m_subscriptions)
        {
            if ( !m_subscriptions.TryGetValue(typeof(T), out UnorderedList<Subscriber> subscribers) )
            {
                return 0;
            }
            
            // Counts collected subscribers not yet pruned by a post.
            return subscribers.Count;
        }
    }
    
    /**	\brief	Return the number of subscribers currently subscribed for a keyed
        message type (argMessageType, argKey).
    */
    public int SubscribersFor<T,TKey>(TKey argKey)
    {
        lock (m_filteredSubscriptions)
        {
			if ( !m_filteredSubscriptions.TryGetValue(typeof(T), out System.Collections.Generic.IDictionary<Object, FilteredSubscription> subscriptions) )
			{
				return 0;
			}

			if ( !subscriptions.TryGetValue(argKey, out FilteredSubscription res) )
			{
				return 0;
			}

            lock (res)
            {
				// Also counts collected entries not yet pruned.
				return res.Subscribers.Count;
            }
        }
    }
    
    #endregion

    private readonly System.Collections.Generic.IDictionary<Type, UnorderedList<Subscriber>>
		m_subscriptions;

    private readonly System.Collections.Generic.IDictionary<Type, System.Collections.Generic.IDictionary<Guid, int>>
        m_subscribersIndices;
                                                             
    private readonly System.Collections.Generic.IDictionary<Type, System.Collections.Generic.IDictionary<Object, FilteredSubscription>>   
        m_filteredSubscriptions;




/// <summary>
/// One key's subscribers for one message type, under the same list-and-index invariant as the
/// unfiltered lists; instances are used as their own locks.
/// </summary>
private class FilteredSubscription
{
    public FilteredSubscription()
    {
        Subscribers = new UnorderedList<Subscriber>(4);
        
        SubscriberIndices =
            new System.Collections.Generic.Dictionary<Guid,int>(4);
    }
    
    public UnorderedList<Subscriber> Subscribers
    { get; }
    
    public System.Collections.Generic.IDictionary<Guid,int> SubscriberIndices
	{ get; }
}




private class Subscriber
{
    public Subscriber(IIdentifiable argSub)
    {
        // The Id is copied so a collected subscriber's index entry can still be removed by Id.
        Id = argSub.Id;
        // Held weakly so the bus never keeps a subscriber alive; dead entries are pruned when a
        // message of that type is posted.
        Ref = new WeakReference(argSub);
    }

    public Guid Id
    { get; }

    public WeakReference Ref
    { get; }
};


/// <summary>
/// Throws if the maps disagree. Checks only counts and Id membership, not that stored indices match
/// positions, and takes no locks.
/// </summary>
internal void ValidateInternalState()
{
    void AssertInSync(UnorderedList<Subscriber> subs, System.Collections.Generic.IDictionary<Guid,int> lookup)
    {
        Assert(subs.Count, lookup.Count);
        
        foreach (Subscriber s in subs)
        {
            Assert(true, lookup.ContainsKey(s.Id));
        }
    }

    Assert(m_subscriptions.Count, m_subscribersIndices.Count);
    
    foreach (Type action in m_subscriptions.Keys)
    {
        UnorderedList<Subscriber> subs = m_subscriptions[action];
        System.Collections.Generic.IDictionary<Guid,int> indices = m_subscribersIndices[action];

        AssertInSync(subs, indices);
    }
    
    foreach (System.Collections.Generic.IDictionary<Object, FilteredSubscription> keyed in m_filteredSubscriptions.Values)
    {
        foreach (Object key in keyed.Keys)
        {
            FilteredSubscription keyedsubs = keyed[key];
            
            AssertInSync(keyedsubs.Subscribers, keyedsubs.SubscriberIndices);
        }
    }
}

/// <summary>
/// Values are compared with Equals, so the boxed ints and bools passed here compare by value.
/// </summary>
internal static void Assert<T>(T lhs, T rhs)
{
	if (!lhs.Equals(rhs))
	{
		throw new System.Exception("Message bus internal state out of sync!");
	}
}


}
}
