#version 300 es
// Grid: ground quad on y = 0 (±100 units) built from gl_VertexID, no vertex buffer.
precision highp float;

uniform mat4 projectionView;

out vec3 worldPosition;

const vec2 corners[6] = vec2[6](
    vec2(-1.0, -1.0), vec2(1.0, -1.0), vec2(1.0, 1.0),
    vec2(1.0, 1.0), vec2(-1.0, 1.0), vec2(-1.0, -1.0)
);

void main()
{
    vec2 xz = corners[gl_VertexID] * 100.0;
    worldPosition = vec3(xz.x, 0.0, xz.y);
    gl_Position = projectionView * vec4(worldPosition, 1.0);
}
