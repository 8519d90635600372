/*
 * Runs a particle simulation on the GPU with two vertex buffers used in turn. Update draws the
 * particles in one buffer as points, with transform feedback capturing the shader output into the
 * other buffer, and then swaps the two; Render draws whichever buffer was written last. Each
 * particle is one point vertex laid out as in the constructor. The constructor fills every slot of
 * both buffers with a default particle, so the count starts equal to capacity. The feedback and
 * query objects are created here and deleted later through GPUContext's deletion queue.
 */
using Silk.NET.OpenGLES;

namespace DorraVel.Renderer;

public unsafe class Emitter
{
    private uint tfo; // Transform Feedback Object
    private uint qro; // Query Object

    /// <summary>
    /// The array at readBufferIndex holds the current state; the array at 1 - readBufferIndex is
    /// the feedback target.
    /// </summary>
    private VertexArray[] vertexArrays = new VertexArray[2];
    private uint maxParticlesCount;
    private int readBufferIndex;
    private uint numberOfParticles;

    public Emitter(uint maxParticlesCount)
    {
        uint[] indices = new uint[1];
        GPUContext.GL.GenTransformFeedbacks(1, indices);
        tfo = indices[0];

        indices = new uint[1];
        GPUContext.GL.GenQueries(1, indices);
        qro = indices[0];

        BufferLayout bufferLayout = new BufferLayout(
            new LayoutElement(Shader.DataType.Int, "type", false),
            new LayoutElement(Shader.DataType.Vector3f, "position", false),
            new LayoutElement(Shader.DataType.Vector3f, "velocity", false),
            new LayoutElement(Shader.DataType.Float, "lifeTime", false),
            new LayoutElement(Shader.DataType.Float, "size", false),
            new LayoutElement(Shader.DataType.Float, "life", false),
            new LayoutElement(Shader.DataType.Vector4f, "color", false),
            new LayoutElement(Shader.DataType.Float, "angularVelocity", false),
            new LayoutElement(Shader.DataType.Float, "rotation", false)
        );

        uint stride = bufferLayout.GetStride();

        VertexBuffer vertexBuffer = new VertexBuffer(stride * maxParticlesCount, Buffer.Type.DynamicDraw,
            bufferLayout);
        VertexArray vertexArray = new VertexArray(Primitive.Point);
        vertexArray.AddVertexBuffer(vertexBuffer);

        vertexArrays[0] = vertexArray;

        vertexBuffer = new VertexBuffer(stride * maxParticlesCount, Buffer.Type.DynamicDraw, bufferLayout);
        vertexArray = new VertexArray(Primitive.Point);
        vertexArray.AddVertexBuffer(vertexBuffer);

        vertexArrays[1] = vertexArray;

        this.maxParticlesCount = maxParticlesCount;
        // The count starts at capacity, so FreeSpace returns 0 right after construction.
        this.numberOfParticles = maxParticlesCount;
        Particle particle = new Particle();
        for (int i = 0; i < numberOfParticles; i++)
            SetParticle(i, particle);
    }

    ~Emitter()
    {
        uint[] ids = [tfo], queries = [qro];
        // Finalizers run without a current GL context, so the IDs are copied into arrays and the
        // deletion is queued for the render thread.
        GPUContext.Delete(gl => { gl.DeleteTransformFeedbacks(1, ids); gl.DeleteQueries(1, queries); });
    }

    public uint ParticleCount()
    {
        return numberOfParticles;
    }

    public uint MaxParticleCount()
    {
        return maxParticlesCount;
    }

    public uint FreeSpace()
    {
        return MaxParticleCount() - ParticleCount();
    }

    public void SetParticle(int index, Particle particle)
    {
        // The same particle is written to both buffers at byte offset index * sizeof(Particle), so
        // either buffer can be read first; this needs sizeof(Particle) to equal the layout stride.
        vertexArrays[0].GetVertexBuffer(0).SetData(&particle, (uint)sizeof(Particle), (index * sizeof(Particle)));
        vertexArrays[1].GetVertexBuffer(0).SetData(&particle, (uint)sizeof(Particle), (index * sizeof(Particle)));
    }

    public void Update()
    {
        // Maps 0 to 1 and 1 to 0.
        int writeIndex = 1 - readBufferIndex;

        GPUContext.GL.BindTransformFeedback(GLEnum.TransformFeedback, tfo);
        vertexArrays[readBufferIndex].Bind();
        GPUContext.GL.BindBufferBase(BufferTargetARB.TransformFeedbackBuffer, 0,
            vertexArrays[writeIndex].GetVertexBuffer(0).GetID());
        // With rasterization discarded, the draw runs only vertex processing for the feedback, and
        // nothing reaches the framebuffer.
        GPUContext.GL.Enable(EnableCap.RasterizerDiscard);
        GPUContext.GL.BeginTransformFeedback(PrimitiveType.Points);
        GPUContext.GL.DrawArrays(PrimitiveType.Points, 0, numberOfParticles);
        GPUContext.GL.EndTransformFeedback();

        // Swapping after the feedback makes Render and the next Update read the buffer that was
        // just written.
        readBufferIndex = writeIndex;

        // Unbinding and turning rasterization back on let later draws render normally.
        GPUContext.GL.BindTransformFeedback(GLEnum.TransformFeedback, 0);
        GPUContext.GL.Disable(EnableCap.RasterizerDiscard);
    }

    public void Render()
    {
        RendererCommand.Draw(vertexArrays[readBufferIndex], numberOfParticles);
    }
}
