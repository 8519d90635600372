#version 300 es
// LineBatch2D: transforms coloured vertices and passes the colour through.
precision highp float;

layout(location = 0) in vec3 v_position;
layout(location = 1) in vec4 v_color;

uniform mat4 uv_projectionView;
uniform mat4 uv_transform;

out vec4 color;

void main()
{
    color = v_color;
    gl_Position = uv_projectionView * uv_transform * vec4(v_position, 1.0);
}
