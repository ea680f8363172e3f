/*
 * Holds an atom type value and per-sprite drawing state: placement, rotation, visibility, scale
 * and color.
 */
using Microsoft.Xna.Framework;

namespace Gravitron
{
    public enum AtomType
    {
        AtomGold = -2
    }
    struct spritestruct
    {
        public Vector3 position;
        public Quaternion rotation;
        public bool draw;
        public float scaleFactor;
        public float scaleFactorInc;
        public Vector3 color;
    }
}
