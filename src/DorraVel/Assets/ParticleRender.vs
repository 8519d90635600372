#version 300 es
// Particle render: draws each particle as a point sized by distance, passing colour and age fade.
precision highp float;
precision highp int;

layout(location = 0) in int type;
layout(location = 1) in vec3 position;
layout(location = 2) in vec3 velocity;
layout(location = 3) in float lifeTime;
layout(location = 4) in float size;
layout(location = 5) in float life;
layout(location = 6) in vec4 color;
layout(location = 7) in float angularVelocity;
layout(location = 8) in float rotation;

uniform mat4 projectionView;
uniform mat4 model;

out vec4 particleColor;
out float fade;

void main()
{
    gl_Position = projectionView * model * vec4(position, 1.0);
    gl_PointSize = size * 1000.0 / gl_Position.w;
    particleColor = color;
    fade = clamp(1.0 - life / max(lifeTime, 0.0001), 0.0, 1.0);
}
