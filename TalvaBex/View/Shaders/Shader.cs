/*
 * Turns GLSL source text into a compiled OpenGL shader object of the given type and keeps its GPU
 * handle. The constructor stores the type and source, then calls Create, which creates the object,
 * uploads the source and compiles it. CompileShader checks the compile status and throws
 * ShaderCompilationException carrying the driver's info log. The constructor catches that
 * exception and prints the message and log to the console, so construction never throws.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace TalvaBex.View.Shaders
{
    public class Shader
    {
        private string filePath;
        private int gpuHandle;
        protected readonly ShaderType shaderType;
        protected readonly string shaderSource;
        public int GpuHandle
        {
            get { return gpuHandle; }
            set { gpuHandle = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public string ShaderDescription { get; set; }
        /// <summary>
        /// Compile errors are only printed. If compiling fails, GpuHandle still holds the created
        /// but uncompiled object, and GetInfoLog returns the reason.
        /// </summary>
        public Shader(ShaderType shaderType, string shaderSource)
        {
            try
            {
                this.shaderType = shaderType;

                // Set the GLSL shader source and compile the shader
                this.shaderSource = shaderSource;

                Create();
            }
            catch (ShaderCompilationException sce)
            {
                Console.WriteLine(sce.Message);
                Console.WriteLine(sce.CompilerOutput);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// The chained constructor compiles first, and the path is stored afterwards. The path is
        /// only recorded here; the source is never read from it.
        /// </summary>
        public Shader(ShaderType shaderType, string shaderSource, string filePath)
            : this(shaderType, shaderSource)
        {
            this.filePath = filePath;
        }

        private void Create()
        {
            // Create a new shader object of the given type on the GPU
            gpuHandle = GL.CreateShader(shaderType);

            // Set the shader source code to the shader spot on graphics card
            GL.ShaderSource(gpuHandle, shaderSource);

            // Compile the shader on the graphics card (throw exception if failed)
            CompileShader(gpuHandle);
        }
        public void Delete()
        {
            // Free our shader object
            GL.DeleteShader(gpuHandle);
            // Zeroing the handle means GpuHandle no longer names the freed GPU object.
            this.gpuHandle = 0;
        }
        public string GetInfoLog()
        {
            return GL.GetShaderInfoLog(gpuHandle);
        }
        static void CompileShader(int shader)
        {
            // Get the compile status in case we
            // need to throw a ShaderCompilationException
            GL.CompileShader(shader);
            GL.GetShader(shader, ShaderParameter.CompileStatus, out int code);
            // GL reports the compile status as an int, so it is compared with the integer value of
            // All.True.
            if (code != (int)All.True)
            {
                // We can use `GL.GetShaderInfoLog(shader)` to get information about
                // the error.
                string infoLog = GL.GetShaderInfoLog(shader);
                throw new ShaderCompilationException(
                    $"Error occurred whilst compiling Shader({shader})", infoLog);
            }
        }
        public static string LoadShaderSourceFromDisk(string filePath)
        {
            // If reading fails for any reason, the empty string is returned, so a missing file
            // shows up later as a compile of empty source rather than an exception here.
            string shaderSource = String.Empty;
            try
            {
                shaderSource = System.IO.File.ReadAllText(filePath);
            }
            catch
            {
            }

            return shaderSource;
        }

    }
    [Serializable()]
    public class ShaderCompilationException : Exception
    {
        private readonly string compilerOutput;

        /// <summary>
        /// With no message argument, the base Exception supplies its default message.
        /// </summary>
        public ShaderCompilationException(string compilerOutput)
        {
            this.compilerOutput = compilerOutput;
        }

        public ShaderCompilationException(string message, string compilerOutput)
            : base(message)
        {
            this.compilerOutput = compilerOutput;
        }

        public ShaderCompilationException(
            string message,
            Exception inner,
            string compilerOutput)
            : base(message, inner)
        {
            this.compilerOutput = compilerOutput;
        }

        protected ShaderCompilationException(
                System.Runtime.Serialization.SerializationInfo info,
              System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// This holds the info log passed in by the thrower, which CompileShader fills from
        /// GL.GetShaderInfoLog.
        /// </summary>
        public string CompilerOutput => compilerOutput;
    }
}
