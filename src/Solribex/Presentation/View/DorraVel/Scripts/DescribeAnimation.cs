/*
 * Draws a callout in 2D. A leader line grows from (0,0) to (50,50) at the given speed, then an
 * underline grows as long as the text width plus 20. The text is revealed one character at a time
 * while the underline is drawn, and then the cycle restarts. points holds the segments as
 * start/end pairs, and points[1] equals points[2], so the two segments join.
 */
using System.Numerics;
using DorraVel;
using DorraVel.Renderer;
using DorraVel.Util;

namespace Solribex.Presentation.View.DorraVel.Scripts;

public class DescribeAnimation 
{
    private Vector2[] points;
    private Vector2 currentPoint;
    private int currentLine;
    private float duration = 0;
    private float currentTime = 0;
    private float textStart = 1.0f;
    private float pixelsPerSecond = 0;
    private float charDuration;
    private float charCurrentTime = 0;
    private int currentChar = 0;
    private string str;
    private Font font;

    public DescribeAnimation(string text, float speed, Font font)
    {
        points = new Vector2[4];
        points[0] = new Vector2(0, 0);
        points[1] = new Vector2(50, 50);
        points[2] = new Vector2(50, 50);
        points[3] = new Vector2(50 + font.TextWidth(text) + 20, 50);
        currentPoint = points[0];
        pixelsPerSecond = speed;
        var l1 = (points[1] - points[0]).Length();
        duration = l1 / pixelsPerSecond;
        var l2 = (points[3] - points[2]).Length();
        // The underline time is split into text.Length+1 steps, so the whole text shows before the
        // line ends; for example, width 100 gives length 120, and at speed 60 that is 2 s, which
        // for 5 characters means 0.333 s per character.
        charDuration = ((l2 / pixelsPerSecond) / (text.Length + 1));
        str = text;
        this.font = font;
    }

    public void Update()
    {
        currentTime += Time.DeltaTime;

        if (currentTime > duration)
        {
            // Subtracting the duration keeps the overshoot instead of dropping it.
            currentTime -= duration;
            // With 4 points the limit is 1, so currentLine alternates 0, 1, 0, 1.
            if(currentLine < (points.Length - 2) / 2)
                currentLine++;
            else
                currentLine = 0;
            var l = (points[currentLine*2] - points[currentLine*2+1]).Length();
            duration = l / pixelsPerSecond;
        }

        // textStart is 1, so characters appear only during the underline segment.
        if (currentLine == textStart)
        {
            charCurrentTime += Time.DeltaTime;
            if (charCurrentTime > charDuration)
            {
                charCurrentTime -= charDuration;
                if(currentChar < str.Length)
                    currentChar++;
            }
        }
        else
        {
            // Outside the underline segment the count resets, so the text vanishes when the cycle
            // restarts.
            currentChar = 0;
        }

        // The fraction currentTime/duration gives how far along the current segment the tip is.
        currentPoint = Vector2.Lerp(points[currentLine * 2], points[currentLine * 2 + 1], currentTime / duration);

        // Segments already finished are drawn in full.
        for (int i = 0; i < currentLine; i++)
        {
            Renderer2D.DrawLine(points[i*2], points[i*2+1], new Vector4(1f));
        }
        Renderer2D.DrawLine(points[currentLine*2], currentPoint, new Vector4(1f));
        if (currentChar != 0)
        {
            // The text starts at (60,50), 10 units right of where the underline begins.
            Renderer2D.DrawText(new Vector2(60f, 50f), str.Substring(0, currentChar), font);
        }
    }
    
}
