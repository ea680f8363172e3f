/*
 * Defines the vertex that CSprite packs for point-sprite drawing: a position, a point size and an
 * RGB color. Elements describes the same layout so that CSprite.LoadResources can build a matching
 * vertex declaration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Gravitron
{
    #region Sprites

    struct ourspritevertexformat
    {
        public ourspritevertexformat(Vector3 position, float pointSize, Vector3 color)
        {
            this.position = position;
            this.pointSize = pointSize;
            this.color = color;
        }

        public Vector3 position;
        public float pointSize;
        public Vector3 color;

        /// <summary>
        /// The offsets follow the field order: a Vector3 position takes bytes 0 to 11, the float
        /// size bytes 12 to 15, and the Vector3 color bytes 16 to 27. Reordering the fields would
        /// break this match.
        /// </summary>
        public static VertexElement[] Elements = new VertexElement[]
                                        {
                                            new VertexElement(0, 0, 
                                                              VertexElementFormat.Vector3, 
                                                              VertexElementMethod.Default, 
                                                              VertexElementUsage.Position, 0),
                                            new VertexElement(0, 12, 
                                                              VertexElementFormat.Single, 
                                                              VertexElementMethod.Default, 
                                                              VertexElementUsage.PointSize, 0),
                                            new VertexElement(0, 16, 
                                                              VertexElementFormat.Vector3, 
                                                              VertexElementMethod.Default, 
                                                              VertexElementUsage.Color, 0)
                                        };

        /// <summary>
        /// This must equal 12 + 4 + 12 = 28, the byte length of one vertex described by Elements.
        /// </summary>
        public static int SizeInBytes = 28;
    }
    #endregion
}
