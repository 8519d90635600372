#version 300 es
// PBR: transforms mesh vertices to clip space and passes world position and normal.
precision highp float;

layout(location = 0) in vec3 v_position;
layout(location = 1) in vec3 v_normal;

uniform mat4 projectionView;
uniform mat4 model;

out vec3 worldPosition;
out vec3 worldNormal;

void main()
{
    vec4 world = model * vec4(v_position, 1.0);
    worldPosition = world.xyz;
    worldNormal = mat3(model) * v_normal;
    gl_Position = projectionView * world;
}
