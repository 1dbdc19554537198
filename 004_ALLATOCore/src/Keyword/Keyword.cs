/*
 * Represents one node of a keyword tree, where each node holds a trimmed Value, a Parent link and
 * its own list of children. The full pipe-delimited path is never stored; Path, DisplayPath and
 * ReversePath rebuild it on each read by walking the Parent links up to the root. AddChild(string)
 * splits a path such as "A|B|C" into segments and descends one level at a time, reusing a child
 * with an equal value or creating a new one. Equality and hashing both depend on the value chain
 * from a node up to its root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ALLATO.Core.Keyword
{
	/// <summary>
	/// This class represents a thread in a keyword tree, i.e. each level/branch in a tree/sub-tree is a keyword
	/// </summary>
	public class Keyword : IKeyword
	{
		/// <summary>
		/// Owned by this node and changed only through AddChild and RemoveChild, so each child's
		/// Parent link is kept in step with its list membership.
		/// </summary>
		private readonly List<IKeyword> m_children;
		public Keyword(string argValue)
		{
			m_children = new List<IKeyword>();
			// Trim throws on a null argument, so a keyword can never be built with a null value.
			Value = argValue.Trim();
		}

		public IKeyword Parent { get; set; }

		public IEnumerable<IKeyword> Children { get { return m_children; } }

		/// <summary>
		/// Sets Parent before adding, but does not check for duplicates: adding the same node twice
		/// lists it twice.
		/// </summary>
		public void AddChild(IKeyword argKeyword)
		{
			argKeyword.Parent = this;
			m_children.Add(argKeyword);
		}

		public void RemoveChild(IKeyword argKeyword)
		{
			// Clears Parent only when it points here, so a node already moved under another parent
			// keeps its new link.
			if (argKeyword.Parent == this)
			{
				argKeyword.Parent = null;
			}
			m_children.Remove(argKeyword);
		}

		// Properties
		public string Value { get; set; }

		public bool HasChildren { get { return Children != null && Children.Any(); } }

		public bool HasParent { get { return Parent != null; } }

		public string Path
		{
			get
			{
				// A stack reverses the walk from this node up to the root. For example, C under B
				// under A pushes C, B, A and is read back as "A|B|C".
				var values = new Stack<string>();
				IKeyword currentNode = this;

				do
				{
					values.Push(currentNode.Value);
					currentNode = currentNode.Parent;
				}
				while (currentNode != null);

				var sb = new StringBuilder();
				foreach (var path in values)
				{
					if (sb.Length > 0)
					{
						sb.Append('|');
					}
					sb.Append(path);
				}
				return sb.ToString();
			}
		}

		public string DisplayPath
		{
			get
			{
				// Recurses up to the root, so C under B under A gives "A > B > C", and ReversePath
				// gives "C < B < A".
				return HasParent ? Parent.DisplayPath + " > " + Value : Value;
			}
		}

		public string ReversePath
		{
			get
			{
				return HasParent ? Value + " < " + Parent.ReversePath : Value;
			}
		}

		public bool Equals(Keyword argOther)
		{
			IKeyword keywordLeft = this;
			IKeyword keywordRight = argOther;
			// Compares values level by level up both parent chains. A null argument, or chains of
			// different depth, return false once one side runs out before the other.
			while (keywordLeft != null || keywordRight != null)
			{
				if (keywordLeft == null || keywordRight == null)
				{
					return false;
				}
				if (!String.Equals(keywordLeft.Value, keywordRight.Value))
				{
					return false;
				}
				keywordLeft = keywordLeft.Parent;
				keywordRight = keywordRight.Parent;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Hashing the rebuilt Path agrees with Equals, because two equal value chains always
			// produce the same path string.
			return Path == null ? 0 : Path.GetHashCode();
		}

		public override bool Equals(object argOther)
		{
			var kw = argOther as Keyword;
			return kw != null && Equals(kw);
		}

		/// <summary>
		/// Takes a Keyword string and adds a child to exisiting parent or to new parent.
		/// If parent is not specified, the keyword will be added as child of root 
		/// </summary>
		public IKeyword AddChild(string argPath)
		{
			if (String.IsNullOrEmpty(argPath))
			{
				throw new ArgumentNullException();
			}

			string root;

			var tail = RemoveRoot(argPath, out root);

			// Reuses a child whose value matches the first segment exactly (ordinal,
			// case-sensitive), so repeated paths share their common ancestors.
			var kw = m_children.FirstOrDefault(c => c.Value == root);

			if (kw == null && root != null)
			{
				kw = new Keyword(root);
				AddChild(kw);
			}

			// Recursion returns the deepest node. For example, "A|B" on an empty node creates A,
			// then B under A, and returns B. A path that starts with '|' returns null and adds
			// nothing.
			return kw == null || tail == null ? kw : kw.AddChild(tail);
		}

		/// <summary>
		/// Splits off the first segment. "A|B|C" gives root "A" and tail "B|C", and "A" gives root
		/// "A" with a null tail. A trailing pipe such as "A|" leaves an empty tail, which the
		/// recursive AddChild rejects by throwing.
		/// </summary>
		private string RemoveRoot(string argKeywordPath, out string argRoot)
		{
			var index = argKeywordPath.IndexOf('|');

			if (index == -1)
			{
				index = argKeywordPath.Length;
			}

			if (index == 0)
			{
				argRoot = null;
				return null;
			}

			argRoot = argKeywordPath.Substring(0, index);
			return index != argKeywordPath.Length ? argKeywordPath.Substring(index + 1) : null;
		}
	}
}
