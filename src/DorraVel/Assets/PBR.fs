#version 300 es
// PBR: image-based lighting (irradiance + prefiltered specular + BRDF LUT), Reinhard tone map, gamma 2.2.
precision highp float;

in vec3 worldPosition;
in vec3 worldNormal;

uniform vec3 cameraPosition;
uniform vec4 color;
uniform float metallic;
uniform float roughness;
uniform float ao;

uniform samplerCube irradianceMap;
uniform samplerCube prefilterMap;
uniform sampler2D brdfLUT;

out vec4 fragColor;

vec3 fresnelSchlickRoughness(float cosTheta, vec3 F0, float r)
{
    return F0 + (max(vec3(1.0 - r), F0) - F0) * pow(clamp(1.0 - cosTheta, 0.0, 1.0), 5.0);
}

void main()
{
    vec3 N = normalize(worldNormal);
    vec3 V = normalize(cameraPosition - worldPosition);
    vec3 R = reflect(-V, N);
    float NdotV = max(dot(N, V), 0.0);

    vec3 albedo = color.rgb;
    vec3 F0 = mix(vec3(0.04), albedo, metallic);

    vec3 F = fresnelSchlickRoughness(NdotV, F0, roughness);
    vec3 kD = (vec3(1.0) - F) * (1.0 - metallic);

    vec3 diffuse = texture(irradianceMap, N).rgb * albedo;

    vec3 prefiltered = textureLod(prefilterMap, R, roughness * 4.0).rgb;
    vec2 brdf = texture(brdfLUT, vec2(NdotV, roughness)).rg;
    vec3 specular = prefiltered * (F * brdf.x + brdf.y);

    vec3 c = (kD * diffuse + specular) * ao;
    c = c / (c + vec3(1.0));
    c = pow(c, vec3(1.0 / 2.2));

    fragColor = vec4(c, color.a);
}
