/*
 * Holds 32 flags in one Int32, read and changed singly by bit position or together by mask.
 */
using System;

namespace ALLATO.Framework.BasicStructures;

public struct BitMask
{
	private Int32 m_mask;

	public bool AnySet => m_mask != 0;

	public bool IsSingleSet(int argBit)
	{
		int mask = 1 << argBit;
		return ((m_mask & mask) == mask);
	}

	public bool AreMultipleSet(int argBitMask, bool argStrict)
	{
		int existing = m_mask & argBitMask;
		// Strict needs all mask bits set, loose any one: stored 0b0100 against mask 0b0110 gives
		// false, true.
		return argStrict ? (existing == argBitMask) : (existing != 0);
	}

	public void SetSingle(int argBit, bool argOn)
	{
		SetMultiple(1 << argBit, argOn);
	}

	public void SetMultiple(int argBitMask, bool argOn)
	{
		if (argOn)
		{
			m_mask |= argBitMask;
		}
		else
		{
			m_mask &= ~argBitMask;
		}
	}

	public void SetAll(bool argOn)
	{
		m_mask = argOn ? -1 : 0;
	}
}
