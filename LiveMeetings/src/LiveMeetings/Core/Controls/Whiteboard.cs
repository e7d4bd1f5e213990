using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Com.BribeRa.LiveMeetings.Core.Models;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{
    /// <summary>
    /// A drawing surface with its stroke history. The platform renderer paints Strokes when asked
    /// through RedrawAction, and reports each finished touch stroke to StrokeFinished; a stroke
    /// drawn here is raised as DrawEvent, one drawn elsewhere arrives through DrawLine.
    /// </summary>
    public class Whiteboard : ContentView
    {
        public static readonly BindableProperty AllowEditProperty = BindableProperty.Create(nameof(AllowEdit), typeof(bool), typeof(Whiteboard), false);
        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(Whiteboard), Color.Black);
        public static readonly BindableProperty MarkerProperty = BindableProperty.Create(nameof(Marker), typeof(MarkerType), typeof(Whiteboard), MarkerType.Line);
        public static readonly BindableProperty LineThicknessProperty = BindableProperty.Create(nameof(LineThickness), typeof(int), typeof(Whiteboard), 5);

        private readonly List<WhiteboardStroke> history = new List<WhiteboardStroke>();
        private int shown;

        public event EventHandler<WhiteboardEventArgs> DrawEvent;

        public Action RedrawAction;

        public bool AllowEdit
        {
            get { return (bool)GetValue(AllowEditProperty); }
            set { SetValue(AllowEditProperty, value); }
        }

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public MarkerType Marker
        {
            get { return (MarkerType)GetValue(MarkerProperty); }
            set { SetValue(MarkerProperty, value); }
        }

        public int LineThickness
        {
            get { return (int)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        /// <summary>
        /// The strokes on the board now, oldest first: undone strokes are left out.
        /// </summary>
        public IReadOnlyList<WhiteboardStroke> Strokes => history.Take(shown).ToList();

        /// <summary>
        /// A stroke the user drew, in the board's own coordinates. Ignored while editing is not
        /// allowed.
        /// </summary>
        public void StrokeFinished(IEnumerable<Point> points)
        {
            if (!AllowEdit)
            {
                return;
            }
            var draw = new WhiteboardDraw
            {
                Action = WhiteboardAction.Draw,
                Marker = new WhiteboardMarker
                {
                    Color = ToRgba(Marker == MarkerType.Highlighter ? LineColor.MultiplyAlpha(0.5) : LineColor),
                    Width = LineThickness,
                    Type = MarkerName(Marker)
                },
                PathPoints = points.Select(point => new WhiteboardPathPoint { X = (float)point.X, Y = (float)point.Y }).ToList()
            };
            DrawLine(LineColor, draw);
            DrawEvent?.Invoke(this, new WhiteboardEventArgs { WhiteboardEvent = draw });
        }

        /// <summary>
        /// Adds a stroke without raising DrawEvent; strokes undone before it can no longer be redone.
        /// An eraser stroke is white, whatever its colour.
        /// </summary>
        public void DrawLine(Color color, WhiteboardDraw draw)
        {
            history.RemoveRange(shown, history.Count - shown);
            history.Add(new WhiteboardStroke(draw.Marker?.Type == WhiteboardAction.Eraser ? Color.White : color, draw));
            shown = history.Count;
            Redraw();
        }

        public void Undo()
        {
            if (shown > 0)
            {
                shown--;
                Redraw();
            }
        }

        public void Redo()
        {
            if (shown < history.Count)
            {
                shown++;
                Redraw();
            }
        }

        public void Clear()
        {
            history.Clear();
            shown = 0;
            Redraw();
        }

        public void Redraw()
        {
            RedrawAction?.Invoke();
        }

        private static string ToRgba(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})",
                (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), Math.Round(color.A, 2));
        }

        private static string MarkerName(MarkerType marker)
        {
            switch (marker)
            {
                case MarkerType.Highlighter:
                    return WhiteboardAction.Highlighter;
                case MarkerType.Eraser:
                    return WhiteboardAction.Eraser;
                default:
                    return WhiteboardAction.Marker;
            }
        }
    }

    public class WhiteboardStroke
    {
        public WhiteboardStroke(Color color, WhiteboardDraw draw)
        {
            Color = color;
            Draw = draw;
        }

        public Color Color { get; }

        public WhiteboardDraw Draw { get; }
    }
}
