/*
 * Wraps an OpenGL program built from a vertex shader and a fragment shader. The constructor
 * creates and links it, then caches the location of every active uniform by name. Each Set method
 * makes the program current and writes a uniform through that cache, so no prior UseProgram is
 * needed, but a name the linked program does not report as active throws. Delete detaches and
 * deletes both shaders and the program, then zeroes the handle. Every call needs a current GL
 * context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.OpenGL;

namespace TalvaBex.View.Shaders
{
    class ShaderException : Exception
    {
        public ShaderException(string message) : base(message)
        {
        }
    }

    public class ShaderProgram
    {

        #region Fields

        protected string id;

        protected int gpuHandle;

        private Shader vertexShader;

        private Shader fragmentShader;

        /// <summary>
        /// Filled once at link time; entries are never removed.
        /// </summary>
        private readonly Dictionary<string, int> uniformLocations;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Setting the handle does not refresh the cached uniform locations, which belong to the
        /// program that was linked.
        /// </summary>
        public int GpuHandle
        {
            get
            {
                return gpuHandle;
            }
            set
            {
                gpuHandle = value;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Attaches, links, then queries the uniforms. Active uniform information only exists after
        /// a successful link, and LinkProgram throws before the query if linking failed.
        /// </summary>
        private void CreateShaderProgram(Shader vertexShader, Shader fragmentShader)
        {
            this.vertexShader = vertexShader;
            this.fragmentShader = fragmentShader;

            //create shader program
            this.gpuHandle = GL.CreateProgram();

            // attach vertex and fragment shaders
            if (vertexShader != null)
                GL.AttachShader(this.gpuHandle, vertexShader.GpuHandle);
            if (fragmentShader != null)
                GL.AttachShader(this.gpuHandle, fragmentShader.GpuHandle);

            LinkProgram(this.gpuHandle);

            // bind uniforms
            GL.GetProgram(this.gpuHandle, GetProgramParameterName.ActiveUniforms, out var uniformCount);

            // Uniforms the compiler drops because they do not affect the output are not active, so
            // they get no entry.
            for (var i = 0; i < uniformCount; i++)
            {


                // get the name and locaiont of the ith uniform
                var key = GL.GetActiveUniform(this.gpuHandle, i, out _, out _);
                var val = GL.GetUniformLocation(this.gpuHandle, key);

                // add it to the dictionary
                uniformLocations.Add(key, val);
            }
        }

        /// <summary>
        /// Errors from creation or linking are caught and written to the console. A failed link
        /// still yields an object, with an empty uniform dictionary.
        /// </summary>
        public ShaderProgram(Shader vertexShader, Shader fragmentShader)
        {
            
            try
            {
                // initialize dictionary
                uniformLocations = new Dictionary<string, int>();

                //create shader program
                CreateShaderProgram(vertexShader, fragmentShader);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns -1 when the name is not an active attribute of the linked program.
        /// </summary>
        public int GetAttribLocation(String attribName)
        {
            return GL.GetAttribLocation(this.gpuHandle, attribName);
        }


        /// <summary>
        /// A bound location only takes effect at the next link, so on this already-linked program
        /// it changes nothing until relinking.
        /// </summary>
        public void BindAttributeLocation(int location, string attribute)
        {
            GL.BindAttribLocation(this.gpuHandle, location, attribute);
        }

        /// <summary>
        /// GL reports a successful link as 1.
        /// </summary>
        public bool GetLinkStatus()
        {
            var result = new int[1];
            GL.GetProgram(this.gpuHandle, GetProgramParameterName.LinkStatus, result);

            return result[0] == 1;
        }

        /// <summary>
        /// Asks GL for the log length first, then reads the log in one call.
        /// </summary>
        public string GetInfoLog()
        {
            var infoLogLength = new int[1];
            GL.GetProgram(this.gpuHandle, GetProgramParameterName.InfoLogLength, infoLogLength);

            var length = infoLogLength[0];

            var stringBuilder = new StringBuilder(length);
            GL.GetProgramInfoLog(this.gpuHandle, length, out _, out var infoLog);
            stringBuilder.Append(infoLog);

            return stringBuilder.ToString();
        }

        public void UseProgram()
        {
            //tell GPU to use this program
            GL.UseProgram(this.gpuHandle);
        }

        public void DisableProgram()
        {
            GL.UseProgram(0);
        }

        /// <summary>
        /// Throws with the driver's info log when the link status is not 1.
        /// </summary>
        private static void LinkProgram(int program)
        {
            GL.LinkProgram(program);

            GL.GetProgram(program, GetProgramParameterName.LinkStatus, out var linkStatusCode);
            if (linkStatusCode != 1)
            {
                var infoLog = GL.GetProgramInfoLog(program);
                throw new Exception($"Error occurred whilst linking Program({program}): {infoLog}");
            }
        }

        /// <summary>
        /// Shaders are detached before deletion; an attached shader is only flagged for deletion
        /// until its program goes. Zeroing the handle makes a later UseProgram unbind all programs.
        /// </summary>
        public void Delete()
        {
            GL.DetachShader(gpuHandle, vertexShader.GpuHandle);
            GL.DetachShader(gpuHandle, fragmentShader.GpuHandle);
            vertexShader.Delete();
            fragmentShader.Delete();

            GL.DeleteProgram(gpuHandle);

            gpuHandle = 0;
        }

        /// <summary>
        /// glUniform writes to the currently bound program, which is why each setter binds this one
        /// first.
        /// </summary>
        public void SetInt(string name, int data)
        {
            GL.UseProgram(GpuHandle);
            GL.Uniform1(uniformLocations[name], data);
        }

        public void SetFloat(string name, float data)
        {
            GL.UseProgram(GpuHandle);
            GL.Uniform1(uniformLocations[name], data);
        }

        public void SetMatrix4(string uniformName, OpenTK.Mathematics.Matrix4 data)
        {
            GL.UseProgram(GpuHandle);
            // Transpose is true here, unlike SetUniformMatrix4, which passes false.
            GL.UniformMatrix4(uniformLocations[uniformName], true, ref data);
        }

        public void SetVector3(string uniformName, OpenTK.Mathematics.Vector3 data)
        {
            GL.UseProgram(GpuHandle);
            GL.Uniform3(uniformLocations[uniformName], data);
        }

        public void SetUniform1(string uniformName, float v1)
        {
            GL.UseProgram(GpuHandle);
            GL.Uniform1(uniformLocations[uniformName], v1);
        }
        public void SetUniform3(string uniformName, float v1, float v2, float v3)
        {
            GL.UseProgram(GpuHandle);
            GL.Uniform3(uniformLocations[uniformName], v1, v2, v3);
        }
        public void SetUniform4(string uniformName, float v1, float v2, float v3, float v4)
        {
            GL.UseProgram(GpuHandle);
            GL.Uniform4(uniformLocations[uniformName], v1, v2, v3, v4);
        }

        public void SetUniformMatrix3(string uniformName, float[] m)
        {
            GL.UseProgram(GpuHandle);
            // Transpose is false, so GL reads the nine floats in column-major order, as one
            // matrix.
            GL.UniformMatrix3(uniformLocations[uniformName], 1, false, m);
        }

        public void SetUniformMatrix4(string uniformName, float[] m)
        {
            GL.UseProgram(GpuHandle);
            GL.UniformMatrix4(uniformLocations[uniformName], 1, false, m);
        }

        #endregion Methods
    }
}
