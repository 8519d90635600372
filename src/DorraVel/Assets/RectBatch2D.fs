#version 300 es
// RectBatch2D: samples the rect's texture slot (switch, since sampler arrays need constant indices) times vertex colour.
precision highp float;
precision highp int;

in vec4 color;
in vec2 texCoord;
flat in int textureID;

uniform sampler2D uf_textures[16];

out vec4 fragColor;

void main()
{
    vec4 c = vec4(1.0);
    switch (textureID)
    {
        case 0: c = texture(uf_textures[0], texCoord); break;
        case 1: c = texture(uf_textures[1], texCoord); break;
        case 2: c = texture(uf_textures[2], texCoord); break;
        case 3: c = texture(uf_textures[3], texCoord); break;
        case 4: c = texture(uf_textures[4], texCoord); break;
        case 5: c = texture(uf_textures[5], texCoord); break;
        case 6: c = texture(uf_textures[6], texCoord); break;
        case 7: c = texture(uf_textures[7], texCoord); break;
        case 8: c = texture(uf_textures[8], texCoord); break;
        case 9: c = texture(uf_textures[9], texCoord); break;
        case 10: c = texture(uf_textures[10], texCoord); break;
        case 11: c = texture(uf_textures[11], texCoord); break;
        case 12: c = texture(uf_textures[12], texCoord); break;
        case 13: c = texture(uf_textures[13], texCoord); break;
        case 14: c = texture(uf_textures[14], texCoord); break;
        case 15: c = texture(uf_textures[15], texCoord); break;
        default: break;
    }
    fragColor = c * color;
}
