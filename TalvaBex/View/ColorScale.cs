/*
 * Draws a color legend as a quad of two triangles. Each vertex carries a scale value, the quad
 * blends it between vertices, and the fragment shader maps it onto up to eight color stops.
 * Initialize must run first with a live GL context: it compiles and links the shaders into
 * shader2d, stores the stop count, values and colors, and uploads the vertex buffer and attribute
 * layout. Render then sends the matrices and every stop as uniforms and draws. Dispose frees the
 * buffers and the program and nulls shader2d, after which Render returns without drawing.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK.Mathematics;
using TalvaBex.Settings;
using System;
using TalvaBex.View.Shaders;
using System.Collections.Generic;
using System.Drawing;

namespace TalvaBex.View
{
    /// <summary>
    /// Owns one shader program, one vertex buffer and one vertex array, none of which exist before
    /// Initialize.
    /// </summary>
    public class ColorScale : IDisposable
    {
        /// <summary>
        /// Render indexes both lists from 0 to colorNumber - 1, so each list needs at least that
        /// many entries, and the shader only declares eight stop slots.
        /// </summary>
        int colorNumber;
        /// <summary>
        /// Stop positions, paired by index with listColors; the shader only matches a value between
        /// entries i and i+1 when they rise, so the values need to be ascending.
        /// </summary>
        List<float> listColorValues;
        /// <summary>
        /// Initialize stores the caller's lists by reference, so later edits to them show up on the
        /// next Render.
        /// </summary>
        List<Color> listColors;
        /// <summary>
        /// Sends every uniform on each call rather than once, which lets changed stop values or
        /// colors take effect on the next frame.
        /// </summary>
        public void Render(Matrix4 matrixModel, Matrix4 matrixView, Matrix4 matrixProjection)
        {
            if (shader2d == null)
                return;

            shader2d.UseProgram();

            shader2d.SetMatrix4("model", matrixModel);
            shader2d.SetMatrix4("view", matrixView);
            shader2d.SetMatrix4("projection", matrixProjection);

            // In the fragment shader a value below 0 takes color0, a value of 1 or more takes the
            // last stop's color, and a value between two stops is blended between their colors.
            // Pixels within 0.02 of a whole x or y coordinate get the border color instead. With
            // fewer than two stops the search loop never runs and the quad stays black apart from
            // the border.
            shader2d.SetInt("colorNumber", colorNumber);
            // Uniform names are built as color0 to color7 and value0 to value7; a ninth stop would
            // name a uniform the shader does not declare, and the setter's dictionary lookup would
            // throw.
            for (int i=0; i < colorNumber; i++)
            {
                string colorUniformName = "color" + i;
                string valueUniformName = "value" + i;

                // Color channels are bytes, so each is divided by 255 to reach the shader in its
                // 0 to 1 range.
                shader2d.SetUniform3(colorUniformName,
                listColors[i].R / 255f,
                listColors[i].G / 255f,
                listColors[i].B / 255f);

                // The stop value is compared in the shader against the interpolated per-vertex
                // scale value.
                shader2d.SetUniform1(valueUniformName,
                listColorValues[i]);
            }

            GL.BindVertexArray(vertexArrayObject);
            // 24 floats divided by a stride of 4 gives 6 vertices, drawn in buffer order as two
            // triangles.
            GL.DrawArrays(PrimitiveType.Triangles, 0, vertexData.Length / strideSize);
        }


        #region Shaders
        // vertex array data
        float[] vertexData = new float[] {
            // x,  y,  z,      scale value
            0.0f,  0.0f,  0.0f, 0.0f, // bottom left
            0.0f,  1.0f,  0.0f, 1.05f, // bottom right - scale boundary
            1.0f,  1.0f,  0.0f, 1.05f, // top right    - scale boundary

            1.0f,  1.0f,  0.0f, 1.05f, // top right    - scale boundary
            1.0f,  0.0f,  0.0f, 0.0f,  // top left
            0.0f,  0.0f,  0.0f, 0.0f  // bottom left
        };

        // index array data, not used
        uint[] indicesData = new uint[] { 0, 1, 2, 2, 3, 0 };
        /// <summary>
        /// Each vertex is three position floats at offset 0 and one scale float at offset 3, four
        /// floats in all. The scale value is 0 at y = 0 and 1.05 at y = 1, so it equals 1.05 * y.
        /// For example y = 0.5 gives 0.525, and everything above y ≈ 0.952 reaches 1 and takes the
        /// last color.
        /// </summary>
        const int vertexOffset = 0;
        const int vertexSize = 3;
        const int scaleValueSize = 1;
        const int scaleValueOffset = 3;
        const int strideSize = 4;

        // MVP matrix uniforms
        Matrix4 matrixModel = Matrix4.Identity;
        Matrix4 matrixView = Matrix4.Identity;
        Matrix4 matrixProjection = Matrix4.Identity;

        // vertex shader (GLSL)
        string vertexShaderSource = @"
#version 330 core

in vec3 in_Position;
in float in_ScaleValue;

out vec4 scaleValue;

uniform mat4 model;
uniform mat4 view;
uniform mat4 projection;

void main(void)
{
    mat4 mvp = model*view*projection;

	gl_Position = vec4(in_Position, 1.0)*mvp;
    scaleValue = vec4(in_Position, in_ScaleValue);
}
";

        // fragment shader (GLSL)
        string fragmentShaderSource = @"
#version 330 core

in vec4 scaleValue;

out vec4 out_Color;

uniform float value0, value1, value2, value3, value4, value5, value6, value7;
uniform vec3 color0, color1, color2, color3, color4, color5, color6, color7;
uniform int colorNumber;

void main(void)
{
	// initial settings
	float scaleLevels[8] = float[8](value0, value1, value2, value3, value4, value5, value6, value7);
	vec3 colorValues[8]  = vec3[8](color0, color1, color2, color3, color4, color5, color6, color7);

	vec4 defaultColor = vec4(0.0, 0.0, 0.0, 1.0);
	
	vec4 minColor = defaultColor;
	vec4 maxColor = defaultColor;
	float pixelScaleValueStart = 0.0;
    float pixelScaleValueEnd = 1.0;
	
	out_Color = defaultColor;

    float xPart = fract(scaleValue.x);
float yPart = fract(scaleValue.y);

if (xPart >= 0.98 ||
xPart <=0.02 ||
yPart >= 0.98 ||
yPart <=0.02)
{
    out_Color = vec4(1.05, 1.15, 1.1, 1.0);
    return;
}

    float pixelValue = scaleValue.w;

//out_Color = vec4(0.5, 0.4, 0.3, 1.0);
//return;
    
	// find corresponding color to ADC value

    int maxCounterValue = colorNumber-1;

	for (int i=0; i<maxCounterValue ; i++)
	{

// set values between minimal and maximal values
			if(pixelValue < 0)
            {
				out_Color = vec4(colorValues[0], 1.0);
                break;
            }
        if(pixelValue >= 1.0)
            {
				int maximalColorIndex = colorNumber - 1;
				if (maximalColorIndex < 0)
				{
					// set black if there are no colors
					out_Color = vec4(0.0, 0.0, 0.0, 1.0);
					break;
				}
				
				// else set maximal color
                out_Color = vec4(colorValues[maximalColorIndex], 1.0);
                break;
            }

		if (pixelValue >= scaleLevels[i] && pixelValue <= scaleLevels[i+1])
		{
			minColor = vec4(colorValues[i], 1.0);
			maxColor = vec4(colorValues[i+1], 1.0);
			
			pixelScaleValueStart = scaleLevels[i];
            pixelScaleValueEnd = scaleLevels[i+1];
			
/*
            // set values between minimal and maximal values
			if(pixelValue < 0)
            {
				out_Color = vec4(colorValues[0], 1.0);
                break;
            }
			else if(pixelValue >= 1.0)
            {
				int maximalColorIndex = colorNumber - 1;
				if (maximalColorIndex < 0)
				{
					// set black if there are no colors
					out_Color = vec4(0.0, 0.0, 0.0, 1.0);
					break;
				}
				
				// else set maximal color
                out_Color = vec4(colorValues[maximalColorIndex], 1.0);
                break;
            }*
            else*/ if (minColor == maxColor)
            {
                out_Color = minColor;
                break;
            }
			else
            {
				// color interpolation
				out_Color = 
				mix(minColor, maxColor, (pixelValue - pixelScaleValueStart+0.05) /
				(pixelScaleValueEnd - pixelScaleValueStart));

                break;
            }
		}
	}
	
}
";
        #endregion

        // program and shader handles
        int vertexBufferObject;
        /// <summary>
        /// The handles stay zero until GenerateBuffers runs, and DestroyBuffers skips any handle
        /// that is still zero.
        /// </summary>
        int vertexArrayObject;
        int elementBufferObject;
        /// <summary>
        /// Null before Initialize and after Dispose; Render checks it so nothing is drawn without a
        /// program.
        /// </summary>
        ShaderProgram shader2d;

        // load and store shaders on GPU, generate buffers
        public void Initialize(int colorNumber, List<float> listColorValues, List<Color> listColors)
        {
            Shader vertex = new Shader(ShaderType.VertexShader, vertexShaderSource);
            Shader fragment = new Shader(ShaderType.FragmentShader, fragmentShaderSource);
            // The ShaderProgram constructor catches its own link errors and writes them to the
            // console. A failed link therefore leaves shader2d non-null, with no cached uniforms.
            shader2d = new ShaderProgram(vertex, fragment);
            shader2d.UseProgram();

            this.colorNumber = colorNumber;
            this.listColorValues = listColorValues;
            this.listColors = listColors;

            // Buffers are built after the program exists because the attribute locations are read
            // from the linked program.
            GenerateBuffers();
        }

        /// <summary>
        /// Unbinds the buffer and vertex array before deleting them, so no binding points at a
        /// deleted object.
        /// </summary>
        void DestroyBuffers()
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindVertexArray(0);
            if (vertexBufferObject != 0)
                GL.DeleteBuffer(vertexBufferObject);
            if (vertexArrayObject != 0)
                GL.DeleteVertexArray(vertexArrayObject);
        }

        /// <summary>
        /// Uploads vertexData once as StaticDraw, then records in the vertex array how each shader
        /// input reads it. While the array is bound, each VertexAttribPointer call captures the
        /// buffer currently bound to ArrayBuffer.
        /// </summary>
        void GenerateBuffers()
        {
            // generate vertex buffer object
            vertexBufferObject = GL.GenBuffer();
            GL.BindBuffer(  BufferTarget.ArrayBuffer,
                            vertexBufferObject);

            // set initial data and read/write property
            GL.BufferData(  BufferTarget.ArrayBuffer,
                            vertexData.Length * sizeof(float),
                            vertexData,
                            BufferUsageHint.StaticDraw);

            

            // generate vertex array
            vertexArrayObject = GL.GenVertexArray();
            // Binding the vertex array before the attribute calls is what makes them part of its
            // state, which Render restores by binding only this array.
            GL.BindVertexArray(vertexArrayObject);

            // position
            int shaderAttributeIndex = shader2d.GetAttribLocation("in_Position");
            // position
            GL.VertexAttribPointer(shaderAttributeIndex,
                                   vertexSize,
                                   VertexAttribPointerType.Float,
                                   false,
                                   strideSize * sizeof(float),
                                   vertexOffset * sizeof(float));
            GL.EnableVertexAttribArray(shaderAttributeIndex);

            // ADC value
            shaderAttributeIndex = shader2d.GetAttribLocation("in_ScaleValue");
            // The scale value starts 3 * 4 = 12 bytes into each 16-byte vertex.
            GL.VertexAttribPointer(shaderAttributeIndex,
                                   scaleValueSize,
                                   VertexAttribPointerType.Float,
                                   false,
                                   strideSize * sizeof(float),
                                   scaleValueOffset * sizeof(float));
            GL.EnableVertexAttribArray(shaderAttributeIndex);
        }

        

        /// <summary>
        /// Frees the vertex buffer and array, then deletes the shader program and its shaders.
        /// </summary>
        public void Dispose()
        {
            DestroyBuffers();
            shader2d?.Delete();
            // With the field cleared, later Render calls return without drawing.
            shader2d = null;
        }
    }
}
