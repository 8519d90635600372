/*
 * Collects 2D points as consecutive start/end pairs and draws each pair as a line segment just
 * above the ground plane, with each point's X going to world X and its Y to world Z.
 */
using System.Numerics;

namespace Solribex.Presentation.View.DorraVel.Map3D;

public class LayerKdTree
{
    List<Vector2> lines;
    
    private LayerKdTree()
    {
        lines = new List<Vector2>();
    }

    public void Add(List<Vector2> lines)
    {
        this.lines.AddRange(lines);
    }

    public void Render()
    {
        for(int i = 0; i < lines.Count; i += 2)
        {
            global::DorraVel.Renderer.PrimitiveRenderer.DrawLine(new Vector3(lines[i].X, 0.01f, lines[i].Y),
                new Vector3(lines[i+1].X, 0.01f, lines[i+1].Y), new Vector4(1,1,0,1));
        }
    }
}
