// Stand-in for Silverlight 5's XNA graphics (Microsoft.Xna.Framework): the math hands on to
// System.Numerics, whose matrices follow XNA's row-vector convention; the device rasterizes
// nothing, keeps what it is given and prints each draw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public record struct Vector2(float X, float Y);

    public record struct Vector3(float X, float Y, float Z)
    {
        public static Vector3 Zero => default;

        public static Vector3 Up => new Vector3(0, 1, 0);

        internal System.Numerics.Vector3 ToNumerics()
        {
            return new System.Numerics.Vector3(X, Y, Z);
        }
    }

    public record struct Color(int R, int G, int B, int A);

    public static class MathHelper
    {
        public const float PiOver4 = MathF.PI / 4;
    }

    /// <summary>
    /// Lies in memory as Matrix4x4 does, one row after another.
    /// </summary>
    public struct Matrix
    {
        private Matrix4x4 value;

        private Matrix(Matrix4x4 value)
        {
            this.value = value;
        }

        public static Matrix Identity => new Matrix(Matrix4x4.Identity);

        public static Matrix CreateScale(float scale)
        {
            return new Matrix(Matrix4x4.CreateScale(scale));
        }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return new Matrix(matrix1.value * matrix2.value);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public enum VertexElementFormat { Vector2, Vector3 }

    public enum VertexElementUsage { Position, TextureCoordinate }

    public enum SurfaceFormat { Color }

    public enum BufferUsage { WriteOnly }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    public enum PrimitiveType { TriangleList }

    public record struct VertexElement(int Offset, VertexElementFormat Format, VertexElementUsage Usage, int UsageIndex);

    public record VertexDeclaration(params VertexElement[] Elements);

    public class VertexBuffer
    {
        /// <summary>
        /// This constructor ignores the declaration, the vertex count and the usage, and it
        /// allocates nothing; XNA sizes the buffer from the vertex count and the declaration.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage usage)
        {
        }

        internal byte[] Data { get; private set; }

        /// <summary>
        /// This SetData ignores offsetInBytes and vertexStride and replaces the whole Data with the
        /// chosen elements. XNA instead writes them into the buffer starting at offsetInBytes.
        /// </summary>
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            Data = MemoryMarshal.AsBytes(data.AsSpan(startIndex, elementCount)).ToArray();
        }
    }

    /// <summary>
    /// Keeps the shader's source as it is; nothing compiles or runs it.
    /// </summary>
    public class VertexShader
    {
        internal string Source { get; private set; }

        public static VertexShader FromStream(GraphicsDevice graphicsDevice, Stream code)
        {
            return new VertexShader { Source = new StreamReader(code).ReadToEnd() };
        }
    }

    public class PixelShader
    {
        internal string Source { get; private set; }

        public static PixelShader FromStream(GraphicsDevice graphicsDevice, Stream code)
        {
            return new PixelShader { Source = new StreamReader(code).ReadToEnd() };
        }
    }

    public class Texture2D
    {
        /// <summary>
        /// This texture ignores mipMap and format and keeps only one RGBA level; XNA allocates the
        /// full mip chain when mipMap is true.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            Pixels = new byte[width * height * 4];
        }

        public int Width { get; }

        public int Height { get; }

        internal byte[] Pixels { get; }
    }

    public class GraphicsDevice
    {
        // vs_2_0 has 256 float4 constant registers.
        private readonly float[] vertexShaderConstants = new float[256 * 4];
        private VertexBuffer vertexBuffer;
        private VertexShader vertexShader;
        private PixelShader pixelShader;

        public Texture2D[] Textures { get; } = new Texture2D[16];

        /// <summary>
        /// Nothing is rasterized, so there is no target or depth to clear.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void SetVertexBuffer(VertexBuffer vertexBuffer)
        {
            this.vertexBuffer = vertexBuffer;
        }

        public void SetVertexShader(VertexShader vertexShader)
        {
            this.vertexShader = vertexShader;
        }

        public void SetPixelShader(PixelShader pixelShader)
        {
            this.pixelShader = pixelShader;
        }

        public void SetVertexShaderConstantFloat4<T>(int startRegister, ref T value) where T : struct
        {
            MemoryMarshal.Cast<T, float>(new Span<T>(ref value)).CopyTo(vertexShaderConstants.AsSpan(startRegister * 4));
        }

        /// <summary>
        /// Prints the draw with the texture in slot 0 and registers c0 to c3, where Cube puts
        /// its transform; as a device does, it refuses to draw without a vertex buffer and
        /// both shaders.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            if (vertexBuffer == null || vertexShader == null || pixelShader == null)
            {
                throw new InvalidOperationException("A vertex buffer, a vertex shader and a pixel shader must be set before drawing.");
            }
            Texture2D texture = Textures[0];
            IEnumerable<string> registers = vertexShaderConstants.Take(16).Select(c => c.ToString("F6", CultureInfo.InvariantCulture));
            Console.WriteLine($"DrawPrimitives {primitiveType} {startVertex} {primitiveCount} {texture.Width}x{texture.Height} c0-c3: {string.Join(" ", registers)}");
        }
    }
}

namespace Microsoft.Xna.Framework.Silverlight
{
    public class GraphicsDeviceManager
    {
        public static GraphicsDeviceManager Current { get; } = new GraphicsDeviceManager();

        public GraphicsDevice GraphicsDevice { get; } = new GraphicsDevice();
    }

    public static class BitmapSourceExtensions
    {
        public static void CopyTo(this BitmapImage bitmap, Texture2D texture)
        {
            bitmap.Pixels.CopyTo(texture.Pixels, 0);
        }
    }
}
