/*
 * Edges a guide can anchor to; numbering starts at 1, so zero names no member.
 */
namespace ALLATO.Core.Guides;

public enum GuideAnchor
{
    Top = 1,
    Bottom = 2,
    Left = 3,
    Right = 4
}
