/*
 * Serializable plain value holding a guide's position, direction and color.
 */
using System.Drawing;

namespace ALLATO.Core.Guides;

[Serializable]
public struct ProcessedGuide
{
    public float Position;
    public int Direction;
    public Color Color;
}
