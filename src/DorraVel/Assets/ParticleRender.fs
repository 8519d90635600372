#version 300 es
// Particle render: textured point sprite tinted by the particle colour, alpha faded with age.
precision highp float;

in vec4 particleColor;
in float fade;

uniform sampler2D smokeTexture;

out vec4 fragColor;

void main()
{
    vec4 c = texture(smokeTexture, gl_PointCoord) * particleColor;
    fragColor = vec4(c.rgb, c.a * fade);
}
