/*
 * Keyword tree node with a settable parent and value and read-only children; a child is added
 * either as a node or from a path string, which returns an IKeyword.
 */
namespace ALLATO.Core.Keyword
{
	public interface IKeyword
	{
		IKeyword Parent { get; set; }
		IEnumerable<IKeyword> Children { get; }

		string Value { get; set; }
		bool HasChildren { get; }
		bool HasParent { get; }
		string Path { get; }
		string DisplayPath { get; }
		string ReversePath { get; }

		void AddChild(IKeyword argKeyword);
		IKeyword AddChild(string argPath);
		void RemoveChild(IKeyword argKeyword);
	}
}
