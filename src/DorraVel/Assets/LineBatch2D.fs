#version 300 es
// LineBatch2D: outputs the interpolated vertex colour.
precision highp float;

in vec4 color;

out vec4 fragColor;

void main()
{
    fragColor = color;
}
