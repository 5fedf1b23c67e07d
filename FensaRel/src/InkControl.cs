using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Input.StylusPlugIns;

namespace FensaRel
{
    /// <summary>
    /// Drawing surface that collects stylus or mouse input into ink strokes shown in an
    /// InkPresenter.
    /// </summary>
    internal class InkControl : Label
    {
        private InkPresenter ip;
        private DynamicRenderer dr;
        private StylusPointCollection stylusPoints;

        public InkControl()
            : base()
        {
            ip = new InkPresenter();
            Content = ip;

            dr = new DynamicRenderer();
            // DynamicRenderer draws the stroke live while the pen moves; attaching its visual
            // makes that feedback appear before the stroke is committed.
            ip.AttachVisuals(dr.RootVisual, dr.DrawingAttributes);
            StylusPlugIns.Add(dr);
        }

        static InkControl()
        {
            Type ownerType = typeof(InkControl);
            // Clipping is on by default so live and committed ink never paint outside the control.
            ClipToBoundsProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(true));
        }


        /// <summary>
        /// Process the StylusDown event by initializing a new point collection (required for working with INK)
        /// </summary>
        /// <param name="e">the event args</param>
        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            // Capture keeps move and up events coming here even if the pen leaves the control
            // mid-stroke.
            Stylus.Capture(this);

            stylusPoints = new StylusPointCollection();
            // Points are requested in the collection's own description so later Add calls accept
            // them without a format mismatch.
            StylusPointCollection points = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(points);
        }

        /// <summary>
        /// Process the StylusMove event by adding more points to the collection (required for working with INK)
        /// </summary>
        /// <param name="e">the event args</param>
        protected override void OnStylusMove(StylusEventArgs e)
        {
            // A move without a preceding down on this control is ignored.
            if (stylusPoints == null)
            {
                return;
            }
            StylusPointCollection points = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(points);
        }

        /// <summary>
        /// Process the StylusUp event by finalizing the point collection (required for working with INK)
        /// </summary>
        /// <param name="e">the event args</param>
        protected override void OnStylusUp(StylusEventArgs e)
        {
            if (stylusPoints == null)
            {
                return;
            }
            StylusPointCollection points = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(points);


            // Stylus strokes keep default drawing attributes, unlike mouse strokes, which copy the
            // renderer's.
            Stroke stroke = new Stroke(stylusPoints);
            ip.Strokes.Add(stroke);
            
            // throw away all s hit points that we did not need
            stylusPoints = null;

            Stylus.Capture(null);
        }


        // override OnMouseDown and so on to catch non-stylus input as well but ignore them if they are stylus input
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Stylus input is also promoted to mouse events; skipping those prevents each pen
            // stroke from being recorded twice.
            if (e.StylusDevice != null)
                return;
            // init stylusPoints collection
            stylusPoints = new StylusPointCollection();
            Point p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));

        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.StylusDevice != null)
                return;
            // Points are only added while the left button is held and a stroke was started here.
            if (e.LeftButton != MouseButtonState.Pressed || stylusPoints == null)
                return;

            // add point to stylusPoints collection
            Point p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));

        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.StylusDevice != null)
                return;
            if (stylusPoints == null)
                return;

            // add final point to stylusPoints collection
            Point p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));
            // convert to stroke and set the visuals
            Stroke stroke = new Stroke(stylusPoints);
            // The stroke is given the renderer's attributes so its look matches the live-drawn
            // feedback.
            stroke.DrawingAttributes = dr.DrawingAttributes;
            ip.Strokes.Add(stroke);
            // throw away all s hit points that we did not need
            stylusPoints = null;

        }

        public void Clear()
        {
            ip.Strokes.Clear();
        }

    }
}
