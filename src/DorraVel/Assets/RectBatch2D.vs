#version 300 es
// RectBatch2D: transforms textured, coloured rect vertices and passes colour, UV and texture slot.
precision highp float;
precision highp int;

layout(location = 0) in vec3 v_position;
layout(location = 1) in vec4 v_color;
layout(location = 2) in vec2 v_texCoord;
layout(location = 3) in int v_textureID;

uniform mat4 uv_projectionView;
uniform mat4 uv_transform;

out vec4 color;
out vec2 texCoord;
flat out int textureID;

void main()
{
    color = v_color;
    texCoord = v_texCoord;
    textureID = v_textureID;
    gl_Position = uv_projectionView * uv_transform * vec4(v_position, 1.0);
}
