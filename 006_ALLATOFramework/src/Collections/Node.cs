/*
 * Builds a tree of nodes that may each hold an element, and walks it depth first. Node<T> only
 * appends children, all created through AddChildren(uint), which the other Add methods reuse
 * before setting elements; NodeTraverser then yields the elements of a root and all its
 * descendants in pre-order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    public class Node<T> : INode<T> where T : class
    {

        private readonly List<INode<T>> m_childrenNodes = new List<INode<T>>();

        public T? WrappedElement { get; private set; }
        /// <summary>
        /// Returns a copy, so callers cannot change the node's own child list through it.
        /// </summary>
        public IEnumerable<INode<T>> Children { get { return m_childrenNodes.ToArray(); } }

        public bool IsLeaf => Children.IsNullOrEmpty();

        public INode<T> AddChild()
        {
            return AddChildren(1).First();
        }

        public IEnumerable<INode<T>> AddChildren(uint argNumOfChildren)
        {
            // Zero is rejected; new nodes start with no wrapped element.
            if (argNumOfChildren == 0)
                throw new ArgumentException("argNumOfChildren needs to be a number greater than 0");

            var childrenList = new List<INode<T>>();
            for (int i = 0; i < argNumOfChildren; i++)
            {
                childrenList.Add(new Node<T>());
            }

            m_childrenNodes.AddRange(childrenList);
            return childrenList;
        }

        public INode<T> AddChild(T argElementToWrap)
        {
            var node = AddChild();
            node.SetWrappedElement(argElementToWrap);

            return node;
        }

        public IEnumerable<INode<T>> AddChildren(IEnumerable<T> argElementsToWrap)
        {
            // A null argument throws from Any; the elements are copied once to an array so they
            // can be paired with the new nodes by index.
            if (!argElementsToWrap.Any())
                throw new ArgumentException("argElementsToWrap needs to contain at least one element to add");
            
            var elementsToWrap = argElementsToWrap.ToArray();
            var numOfChildren = elementsToWrap.Count();

            var childrenNodes = AddChildren((uint)numOfChildren).ToArray();

            for (int i = 0; i < numOfChildren; i++)
            {
                childrenNodes[i].SetWrappedElement(elementsToWrap[i]);
            }

            return childrenNodes;
        }


        public void SetWrappedElement(T argWrappedElement)
        {
            WrappedElement = argWrappedElement;
        }
    }

    public static class NodeTraverser
    {
        public static IEnumerable<T> GetElementsFromRoot<T>(INode<T> argRoot) where T : class
        {
            // Nodes without an element are skipped but their children are still visited: for a
            // root with no element whose children are A (with child C) and B, the output is A, C,
            // B.
            if (argRoot.WrappedElement != null)
                yield return argRoot.WrappedElement;

            if (argRoot.IsLeaf)
                yield break;

            foreach (var childNode in argRoot.Children)
            {
                var childElements = GetElementsFromRoot(childNode);

                foreach (var element in childElements)
                {
                    yield return element;
                }
            }

            yield break;
        }
    }
}
