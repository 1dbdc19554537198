/*
 * Declares a tree node that wraps one element of reference type T and exposes its child nodes. It
 * can create children empty, wrapping a given element, or in batches by count or by element
 * sequence.
 */
using System.Collections.Generic;

namespace ALLATO.Framework.Collections
{
    public interface INode<T> where T : class
    {
        T WrappedElement
        {
            get;
        }

        IEnumerable<INode<T>> Children
        {
            get;
        }

        /// <summary>
        /// True when there are no Children.
        /// </summary>
        bool IsLeaf
        {
            get;
        }

        INode<T> AddChild();

        INode<T> AddChild(T argWrappedElement);
        IEnumerable<INode<T>> AddChildren(uint argNumOfChildren);
        IEnumerable<INode<T>> AddChildren(IEnumerable<T> argWrappedElements);

        void SetWrappedElement(T argWrappedElement);

    }
}
