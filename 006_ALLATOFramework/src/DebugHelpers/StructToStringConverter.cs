/*
 * Renders an object's public instance fields as "name = value" lines, recursing into each field's
 * own fields for a fixed number of levels. The public entry point starts at the configured depth
 * with no indent and with newlines on. The private recursion builds the nested text, then re-reads
 * it line by line to put tabs in front. Collections are shown inline as "( a, b )", with complex
 * elements rendered on one line.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System;
using System.IO;
using System.Text;

namespace ALLATO.Framework.DebugHelpers
{
	/// <summary>
	/// Converts a struct to formatted string of all fields. 
	/// For example: 
	/// value1 = 1234
	/// value2 = string
	/// 
	/// Can be used to automatically log structs such as RECT with changing members.
	/// </summary>
	public class StructToStringConverter
	{
		private readonly int m_recursionLevels;

		public StructToStringConverter(int argRecursionLevels)
		{
			m_recursionLevels = argRecursionLevels;
		}

		public string StructureToString<T>(T argObj)
		{
			return StructureToString(argObj, m_recursionLevels, 0, true);
		}

		private string StructureToString<T>(T argStruct, int argRecursionLevels, uint argIndents, bool argMakeNewLines)
		{
			var sb = new StringBuilder();

			if (argStruct == null)
			{
				return sb.ToString();
			}

			foreach(FieldInfo info in argStruct.GetType().GetFields())
			{
				if (info.IsStatic)
				{
					continue;
				}

				object fieldValue = info.GetValue(argStruct);
				string displayFieldValue = CreateDisplayStringForFieldValue<T>(argRecursionLevels, fieldValue);

				Append(sb, info.Name + " = " + displayFieldValue, 0, argMakeNewLines);

				// Each level lowers the remaining depth by one. At zero only the field's ToString
				// form is written, so a depth of 0 lists just the top-level fields.
				if (argRecursionLevels > 0)
				{
					var sr = new StringReader(StructureToString(fieldValue, argRecursionLevels - 1, argMakeNewLines ? argIndents + 1 : 1u, argMakeNewLines));
					string line = sr.ReadLine();
					while(line != null)
					{
						Append(sb, line, argIndents, argMakeNewLines);
						line = sr.ReadLine();
					}
				}
			}

			return sb.ToString();
		}

		private string CreateDisplayStringForFieldValue<T>(int argRecursionLevels, object argFieldValue)
		{
			// Strings are tested before IEnumerable so that a string shows as text rather than as
			// a list of characters.
			if (argFieldValue is string fieldValueAsString)
			{
				return fieldValueAsString;
			}

			if (argFieldValue is IEnumerable fieldValueAsIEnumerable)
			{
				// For example, an int array {1, 2} gives "( 1, 2 )". Other elements are rendered
				// without newlines at the same depth, and a null element becomes an empty entry.
				return "( " + string.Join(", ", fieldValueAsIEnumerable.Cast<object>().Select(x => (x != null && (x.GetType().IsPrimitive || x is decimal || x is string)) ? x.ToString() : StructureToString(x, argRecursionLevels, 0, false))) + " )";
			}

			return argFieldValue == null ? null : argFieldValue.ToString();
		}

		private static void Append(StringBuilder argSb, string argText, uint argAddIndentations, bool argMakeNewLine)
		{
			for (int i = 0; i < argAddIndentations; ++i)
			{
				argSb.Append("\t");
			}

			argSb.Append(argText);
			if (argMakeNewLine)
			{
				argSb.Append(Environment.NewLine);
			}
		}
	}
}
