#version 300 es
// Particle update (transform feedback): ages and moves particles, respawning dead ones with random values.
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

flat out int outType;
out vec3 outPosition;
out vec3 outVelocity;
out float outLifetime;
out float outSize;
out float outLife;
out vec4 outColor;
out float outAngularVelocity;
out float outRotation;

uniform vec3 generatedPositionMin;
uniform vec3 generatedPositionRange;
uniform vec3 generatedVelocityMin;
uniform vec3 generatedVelocityRange;
uniform float generatedLifetimeMin;
uniform float generatedLifetimeRange;
uniform float generatedAngularVelocityMin;
uniform float generatedAngularVelocityRange;
uniform float generatedSizeMin;
uniform float generatedSizeRange;
uniform float deltaTime;
uniform vec3 initialRandomGeneratorSeed;

uint hash(uint x)
{
    x ^= x >> 16u;
    x *= 0x7feb352du;
    x ^= x >> 15u;
    x *= 0x846ca68bu;
    x ^= x >> 16u;
    return x;
}

// Advances the state and returns a uniform random float in [0, 1).
float random(inout uint state)
{
    state = hash(state);
    return float(state >> 8u) / 16777216.0;
}

void main()
{
    if (life >= lifeTime)
    {
        // Seed from the uniform seed, the slot index and the dying particle's state.
        uint s = hash(uint(gl_VertexID) + 0x9e3779b9u);
        uvec3 seedBits = floatBitsToUint(initialRandomGeneratorSeed);
        uvec3 posBits = floatBitsToUint(position);
        uvec3 velBits = floatBitsToUint(velocity);
        s = hash(s ^ seedBits.x); s = hash(s ^ seedBits.y); s = hash(s ^ seedBits.z);
        s = hash(s ^ posBits.x); s = hash(s ^ posBits.y); s = hash(s ^ posBits.z);
        s = hash(s ^ velBits.x); s = hash(s ^ velBits.y); s = hash(s ^ velBits.z);
        s = hash(s ^ floatBitsToUint(rotation));
        s = hash(s ^ floatBitsToUint(life));

        outType = 1;
        outPosition = generatedPositionMin + generatedPositionRange * vec3(random(s), random(s), random(s));
        outVelocity = generatedVelocityMin + generatedVelocityRange * vec3(random(s), random(s), random(s));
        outLifetime = generatedLifetimeMin + generatedLifetimeRange * random(s);
        outSize = generatedSizeMin + generatedSizeRange * random(s);
        outLife = 0.0;
        outColor = vec4(1.0);
        outAngularVelocity = generatedAngularVelocityMin + generatedAngularVelocityRange * random(s);
        outRotation = 0.0;
    }
    else
    {
        outType = type;
        outPosition = position + velocity * deltaTime;
        outVelocity = velocity;
        outLifetime = lifeTime;
        outSize = size;
        outLife = life + deltaTime;
        outColor = color;
        outAngularVelocity = angularVelocity;
        outRotation = rotation + angularVelocity * deltaTime;
    }

    gl_Position = vec4(outPosition, 1.0);
}
