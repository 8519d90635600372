#version 300 es
// Particle update: placeholder fragment stage (rasterizer discard is on).
precision highp float;

out vec4 fragColor;

void main()
{
    fragColor = vec4(1.0);
}
