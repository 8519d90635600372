#version 300 es
// Grid: anti-aliased 1-unit lines, fading to transparent with distance from the camera.
precision highp float;

in vec3 worldPosition;

uniform vec4 cameraPos;

out vec4 fragColor;

void main()
{
    vec2 coord = worldPosition.xz;
    vec2 grid = abs(fract(coord - 0.5) - 0.5) / fwidth(coord);
    float line = 1.0 - min(min(grid.x, grid.y), 1.0);

    float dist = length(worldPosition - cameraPos.xyz);
    float fade = 1.0 - smoothstep(2.0, 15.0, dist);

    float alpha = line * fade;
    if (alpha < 0.001)
        discard;

    fragColor = vec4(vec3(0.6), alpha);
}
