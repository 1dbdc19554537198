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
        /// Default member derived from Children; an implementing class may supply its own IsLeaf
        /// instead.
        /// </summary>
        bool IsLeaf
        {
            get
            {
                return Children.IsNullOrEmpty();
            }
        }

        INode<T> AddChild();

        INode<T> AddChild(T argWrappedElement);
        IEnumerable<INode<T>> AddChildren(uint argNumOfChildren);
        IEnumerable<INode<T>> AddChildren(IEnumerable<T> argWrappedElements);

        void SetWrappedElement(T argWrappedElement);

    }
}
