/*
 * Builds a textured cube and draws it with custom shaders on the Silverlight XNA graphics device.
 * The constructor fills a vertex buffer with 36 vertices and loads a vertex shader, a pixel shader
 * and an image from application resources. It then copies the image into a texture, and every
 * resource is created on the device held in a static field. Each Draw call turns the yaw, pitch
 * and roll values in State into a rotation and combines it with the caller's view-projection
 * matrix. It then binds the buffer, shaders, matrix and texture and draws 12 triangles.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Silverlight;

namespace _20110507LT
{
    /// <summary>
    /// Vertex layout of 20 bytes: a position followed by one texture coordinate.
    /// </summary>
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 UV;

        public VertexPositionTexture(Vector3 position, Vector2 uv)
        {
            Position = position;
            UV = uv;
        }

        /// <summary>
        /// The texture coordinate element starts at byte offset 12, right after the three floats of
        /// Position, so the field order in the struct must match these offsets.
        /// </summary>
        public readonly static VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );
    }

    public class Cube
    {
        /// <summary>
        /// Read once when the Cube type is first used, so a Cube can only be created once the
        /// graphics device is available.
        /// </summary>
        private static readonly GraphicsDevice resourceDevice = GraphicsDeviceManager.Current.GraphicsDevice;

        private VertexBuffer vertexBuffer;
        private VertexShader vertexShader;
        private PixelShader pixelShader;
        private Texture2D texture;

        public Cube()
        {
            vertexBuffer = CreateCube();

            // Each resource stream is disposed as soon as its contents have been read into the
            // shader or bitmap.
            Stream stream = Application.GetResourceStream(new Uri("Cube.vs", UriKind.Relative)).Stream;
            vertexShader = VertexShader.FromStream(resourceDevice, stream);
            stream.Dispose();

            stream = Application.GetResourceStream(new Uri("Cube.ps", UriKind.Relative)).Stream;
            pixelShader = PixelShader.FromStream(resourceDevice, stream);
            stream.Dispose();

            Stream imageStream = Application.GetResourceStream(new Uri("20110507LT.png", UriKind.Relative)).Stream;
            BitmapImage image = new BitmapImage();
            image.SetSource(imageStream);
            imageStream.Dispose();

            // No mipmaps are requested; the texture takes the image's pixel size and a colour
            // format that CopyTo then fills.
            texture = new Texture2D(resourceDevice, image.PixelWidth, image.PixelHeight, false, SurfaceFormat.Color);
            image.CopyTo(texture);
        }

        private VertexBuffer CreateCube()
        {
            // Six faces of two triangles each, three vertices per triangle, give 36 entries.
            VertexPositionTexture[] data = new VertexPositionTexture[36];

            // Corner names read as left/right, top/bottom, front/back: x is -1 or 1, y is -1 or 1,
            // front is z = 1 and back is z = -1.
            Vector3 LTF = new Vector3(-1.0f, 1.0f, 1.0f);
            Vector3 LBF = new Vector3(-1.0f, -1.0f, 1.0f);
            Vector3 RTF = new Vector3(1.0f, 1.0f, 1.0f);
            Vector3 RBF = new Vector3(1.0f, -1.0f, 1.0f);

            Vector3 LTB = new Vector3(-1.0f, 1.0f, -1.0f);
            Vector3 RTB = new Vector3(1.0f, 1.0f, -1.0f);
            Vector3 LBB = new Vector3(-1.0f, -1.0f, -1.0f);
            Vector3 RBB = new Vector3(1.0f, -1.0f, -1.0f);

            // UV0 to UV3 span the left half of the image (u from 0 to 0.5) and UV4 to UV7 the
            // right half, so each face shows one half of the image; UV1 equals UV4 and UV3 equals
            // UV6.
            Vector2 UV0 = new Vector2(0.0f, 0.0f);
            Vector2 UV1 = new Vector2(0.5f, 0.0f);
            Vector2 UV2 = new Vector2(0.0f, 1.0f);
            Vector2 UV3 = new Vector2(0.5f, 1.0f);

            Vector2 UV4 = new Vector2(0.5f, 0.0f);
            Vector2 UV5 = new Vector2(1.0f, 0.0f);
            Vector2 UV6 = new Vector2(0.5f, 1.0f);
            Vector2 UV7 = new Vector2(1.0f, 1.0f);

            // Front face (z = 1), whose two triangles share the RTF to LBF diagonal; the front,
            // back (entries 6 to 11) and right (entries 30 to 35) faces use the left half of the
            // image.
            data[0] = new VertexPositionTexture(RTF, UV1);
            data[1] = new VertexPositionTexture(LBF, UV2);
            data[2] = new VertexPositionTexture(LTF, UV0);

            data[3] = new VertexPositionTexture(RTF, UV1);
            data[4] = new VertexPositionTexture(RBF, UV3);
            data[5] = new VertexPositionTexture(LBF, UV2);

            data[6] = new VertexPositionTexture(LBB, UV3);
            data[7] = new VertexPositionTexture(RTB, UV0);
            data[8] = new VertexPositionTexture(LTB, UV1);

            data[9] = new VertexPositionTexture(RBB, UV2);
            data[10] = new VertexPositionTexture(RTB, UV0);
            data[11] = new VertexPositionTexture(LBB, UV3);

            // Top face (y = 1); the top, bottom (entries 18 to 23) and left (entries 24 to 29)
            // faces use the right half of the image.
            data[12] = new VertexPositionTexture(LTB, UV4);
            data[13] = new VertexPositionTexture(RTB, UV5);
            data[14] = new VertexPositionTexture(LTF, UV6);

            data[15] = new VertexPositionTexture(RTB, UV5);
            data[16] = new VertexPositionTexture(RTF, UV7);
            data[17] = new VertexPositionTexture(LTF, UV6);

            data[18] = new VertexPositionTexture(RBB, UV4);
            data[19] = new VertexPositionTexture(LBB, UV5);
            data[20] = new VertexPositionTexture(LBF, UV7);

            data[21] = new VertexPositionTexture(RBF, UV6);
            data[22] = new VertexPositionTexture(RBB, UV4);
            data[23] = new VertexPositionTexture(LBF, UV7);

            data[24] = new VertexPositionTexture(LBF, UV7);
            data[25] = new VertexPositionTexture(LBB, UV6);
            data[26] = new VertexPositionTexture(LTF, UV5);

            data[27] = new VertexPositionTexture(LTF, UV5);
            data[28] = new VertexPositionTexture(LBB, UV6);
            data[29] = new VertexPositionTexture(LTB, UV4);

            data[30] = new VertexPositionTexture(RBB, UV3);
            data[31] = new VertexPositionTexture(RBF, UV2);
            data[32] = new VertexPositionTexture(RTF, UV0);

            data[33] = new VertexPositionTexture(RBB, UV3);
            data[34] = new VertexPositionTexture(RTF, UV0);
            data[35] = new VertexPositionTexture(RTB, UV1);

            // The buffer is sized to the array, declared write-only and filled by one SetData call
            // covering all 36 vertices from index 0.
            VertexBuffer result = new VertexBuffer(resourceDevice, VertexPositionTexture.VertexDeclaration, data.Length, BufferUsage.WriteOnly);
            result.SetData<VertexPositionTexture>(0, data, 0, data.Length, 0);

            return result;
        }

        public void Draw(GraphicsDevice graphicsDevice, TimeSpan totalTime, Matrix viewProjection)
        {
            // Scale 1 and the identity transform leave local equal to the rotation alone; the
            // angles are read from State in radians on every draw, yaw turning about Y, pitch
            // about X and roll about Z.
            Matrix scale = Matrix.CreateScale(1);
            Matrix accumulatedTransform=Matrix.Identity;
            Matrix rotation = Matrix.CreateFromYawPitchRoll(State.sliderYawVal, State.sliderPitchVal, State.sliderRollVal);
            Matrix local = scale * rotation  * accumulatedTransform;

            // XNA multiplies row vectors, so the rotation is applied first, then the view, then
            // the projection.
            Matrix worldViewProj = local * viewProjection;

            graphicsDevice.SetVertexBuffer(vertexBuffer);

            graphicsDevice.SetVertexShader(vertexShader);
            // The combined matrix goes into vertex shader constants starting at register 0, where
            // a 4x4 matrix fills four float4 registers.
            graphicsDevice.SetVertexShaderConstantFloat4(0, ref worldViewProj);
            graphicsDevice.SetPixelShader(pixelShader);
            // The texture is bound to sampler slot 0 for the pixel shader.
            graphicsDevice.Textures[0] = texture;

            // Twelve triangles starting at vertex 0 consume all 36 vertices in the buffer.
            graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 12);
        }

    }
}
