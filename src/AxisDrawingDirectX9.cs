/*
 * Draws a chart axis with Direct3D 9. Render writes the axis line and one tic segment per
 * drawing-list item into this axis's region of the shared position/color vertex buffer, and can
 * preload label text. Draw then draws that region as a line list and renders the labels and the
 * annotation through the font sprite. The region starts at the base class's vertex count and adds
 * m_VertexBufferSize to the count this class reports. DrawLines relies on m_PrimitiveCount from
 * the last fill, so Render must run before Draw for the lines to match the current scaling.
 */
using System;
using System.Collections.Generic;
using SlimDX;
using SlimDX.Direct3D9;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart {
	public class AxisDrawingDirectX9: DrawingDirectX9 {
        /// <summary>
        /// The buffers will be resized only if the new vertex count differs more than
        /// this value to the size of the current vertex buffer.
        /// </summary>
        const  int          m_BufferResizeFactor     = 250;

		/// <summary>
		/// Number of vertices reserved for this axis after the base class's vertices. It is set to
		/// the exact count initially, rounded to multiples of m_BufferResizeFactor on resize, and
		/// set to 0 when the scale is hidden.
		/// </summary>
		private int m_VertexBufferSize;
        /// <summary>
        /// Line segments written by the last fill, equal to the drawing-list count plus one for the
        /// axis line. DrawLines draws nothing while it is 0.
        /// </summary>
        private int m_PrimitiveCount;

        private SlimDX.Direct3D9.Font m_LabelFont;
        private SlimDX.Direct3D9.Font m_AnnotationFont;
        /// <summary>
        /// A quarter turn in radians, used to rotate the annotation text.
        /// </summary>
        const  float        m_cRotation90Degree      = (float) (Math.PI / 2);
        private bool m_PreloadAxisLabels = true;

        public AxisDrawingDirectX9( BaseElement baseElement)
            :base(baseElement) {
            // The handler replaces both font references and invalidates the axis. Dispose removes
            // this subscription again.
            DirectXAccess.FontManager.OnFontChanged += FontManager_OnFontChanged;
            m_LabelFont = DirectXAccess.FontManager.RegisterFont(Axis.AxisStyle.LabelFont);
			m_AnnotationFont = DirectXAccess.FontManager.RegisterFont( Axis.AxisStyle.AnnotationFont );
        }

        /// <summary>
        /// Registers both fonts again from the current axis style, then invalidates the axis so it
        /// is rendered with them.
        /// </summary>
        private void FontManager_OnFontChanged() {
            m_LabelFont = DirectXAccess.FontManager.RegisterFont(Axis.AxisStyle.LabelFont);
            m_AnnotationFont = DirectXAccess.FontManager.RegisterFont(Axis.AxisStyle.AnnotationFont);
            Axis.Invalidate();
        }

        /// <summary>
        /// Inform this Component that an ArtistFont or AxisStyle has changed.
        /// </summary>
        /// <param name="fontType"></param>
        public override void FontChanged(ChartFontType fontType) {
            // The old font is unregistered before its replacement is registered, so registrations
            // stay paired. Font types other than these two change nothing.
            if (fontType == ChartFontType.AxisLabel) {
                DirectXAccess.FontManager.UnregisterFont(m_LabelFont);
                m_LabelFont = DirectXAccess.FontManager.RegisterFont(Axis.AxisStyle.LabelFont);
            }

            if (fontType == ChartFontType.AxisAnnotation) {
                DirectXAccess.FontManager.UnregisterFont(m_AnnotationFont);
                m_AnnotationFont = DirectXAccess.FontManager.RegisterFont( Axis.AxisStyle.AnnotationFont );
            }
        }

		/// <summary>
		/// First vertex index of this axis's region. It reads the base count, not this class's
		/// override, so it excludes m_VertexBufferSize. It is used both as the lock byte offset and
		/// as the DrawPrimitives start vertex.
		/// </summary>
		private int VertexBufferOffset {
			get { return base.VertexBufferCountPositionColor; }
		}

		public bool LabelClippingEnabled
        {
            get
            {
                return m_LabelClippingEnabled;
            }
            set
            {
                m_LabelClippingEnabled = value;
            }
        }

        private bool m_LabelClippingEnabled;

        /// <summary>
        /// Preloads the Axis Labels to result in smoother axis rendering
        /// </summary>
        public bool PreloadAxisLabels
        {
            get { return m_PreloadAxisLabels; }
            set { m_PreloadAxisLabels = value; }
        }


		// We use the super vertex buffer
		protected override int VertexBufferCountPositionColor {
			get {
                // Reports the base vertices plus this axis's region, so the shared buffer is sized
                // to hold both.
                return (base.VertexBufferCountPositionColor + this.m_VertexBufferSize);
            }
        }

        /// <summary>
        /// Fills the vertex buffer new, i.e. all existing vertices are overwritten.
        /// </summary>
        /// <param name="newPosition">The new size of the diagram plotting area</param>
        private void FillVertexBufferAxis(Rectangle newPosition)
        {
            ChartAxis axis = BaseElement as ChartAxis;


            if (!axis.AxisStyle.DrawScale)
            {
                // Shrinks the region to nothing when the scale is hidden, and skips the resize
                // when it is already empty.
                if (m_VertexBufferSize > 0)
                {
                    m_VertexBufferSize = 0;
                    ResizeVertexBufferPositionColor();
                }
                return;
            }

            List<DrawingListItems> list = axis.ScalingHelper.DrawingList;

            
            
            
            // Two vertices for the axis line plus two per item (tic start and tic end). For
            // example, 10 items give 22 vertices and 11 lines.
            int vertexCount = list.Count * 2 + 2; 
            this.ResizeVertexBufferIfNecessary(vertexCount);

            // We use a line list; modulo 2 is important!
            m_PrimitiveCount = list.Count+1;


            // Locks only this axis's bytes: the offset is VertexBufferOffset times the vertex
            // size, and the length is vertexCount times the vertex size. Nothing is written if the
            // lock returns null.
            DataStream buf = VertexBufferPositionColor.Lock(VertexBufferOffset * DirectXAccess.SizeofColoredVertex, vertexCount * DirectXAccess.SizeofColoredVertex, LockFlags.NoOverwrite);
            if (buf != null)
            {
                ColoredVertex vertex = new ColoredVertex();

                // Every vertex written here shares the tic color and a Z of 0.
                vertex.Color = axis.AxisStyle.TicColor.ToArgb();
                vertex.Z = 0.0f;

                double xFactor = axis.XFactor;
                double xOffset = axis.XOffset;
                double yFactor = axis.YFactor;
                double yOffset = axis.YOffset;
                double minValue = axis.MinValue;

                // horizontalMode is 1 when xFactor is 0, so all items share X = xOffset, are
                // spread along Y, and their tics extend along X. verticalMode is the reverse case.
                // If neither factor is 0, both modes are 0 and tics collapse to points.
                int horizontalMode = (xFactor == 0 ? 1 : 0);
                int verticalMode = (yFactor == 0 ? 1 : 0);

                float lastPosX = 0.0f;
                float lastPosY = 0.0f;

                // Tic direction sign: -1 (toward lower X) in horizontalMode, +1 otherwise. It is
                // flipped when StandardTicDirection is off.
                int k = (horizontalMode == 1 ? -1 : 1);

                if (!axis.AxisStyle.StandardTicDirection)
                {
                    k = k * -1;
                }

                // Example: MinorTicLength 3, LabelTicLength 6, horizontalMode 1, standard
                // direction gives k = -1, so the offsets are -3 and -6.
                int offsetMinorTic = k * axis.AxisStyle.MinorTicLength;
                int offsetLabelTic = k * axis.AxisStyle.LabelTicLength;

                // The first line is the axis line itself, from the start to the end of the scale
                vertex.X = (float)(axis.GetStartScaleValue() * verticalMode + xOffset * horizontalMode);
                // In horizontalMode, X stays at xOffset and Y takes the raw start scale value. In
                // verticalMode, Y stays at yOffset and X takes that value.
                vertex.Y = (float)(yOffset * verticalMode + axis.GetStartScaleValue() * horizontalMode);
                buf.Write(vertex);
                vertex.X = (float)(axis.GetEndScaleValue() * verticalMode + xOffset * horizontalMode);
                vertex.Y = (float)(yOffset * verticalMode + axis.GetEndScaleValue() * horizontalMode);
                buf.Write(vertex);

                foreach (DrawingListItems item in list)
                {
                    // Maps a scale value to a coordinate as (Position - MinValue) * factor +
                    // offset. Example: Position 50, MinValue 0, yFactor -2, yOffset 400 gives Y =
                    // 300, while xFactor 0 keeps X at xOffset.
                    vertex.X = lastPosX = (float)((item.Position - minValue) * xFactor + xOffset);
                    vertex.Y = lastPosY = (float)((item.Position - minValue) * yFactor + yOffset);

                    buf.Write(vertex);

                    // Labelled items get the longer label tic and the rest get a minor tic. Either
                    // way each item writes exactly two vertices, matching vertexCount.
                    if (item.HasLabel)
                    {
                        vertex.X = lastPosX + offsetLabelTic * horizontalMode;
                        vertex.Y = lastPosY + offsetLabelTic * verticalMode;
                        buf.Write(vertex);
                    }
                    else
                    {
                        vertex.X = lastPosX + offsetMinorTic * horizontalMode;
                        vertex.Y = lastPosY + offsetMinorTic * verticalMode;
                        buf.Write(vertex);
                    
                    }
                }


                VertexBufferPositionColor.Unlock();
            }
        }        

        private void DrawLines(ChartAxis axis) {
			// Sets the position/color declaration, binds the whole buffer and clears texture stage
			// 0. Drawing starts at VertexBufferOffset, so the base class's vertices are skipped.
			if (m_PrimitiveCount > 0) {
				DirectXAccess.SetVertexDeclarationPositionColor();
				DirectXAccess.Device.SetStreamSource(0, VertexBufferPositionColor, 0, DirectXAccess.SizeofColoredVertex);
				DirectXAccess.Device.SetTexture( 0, null );
                DirectXAccess.Device.DrawPrimitives(PrimitiveType.LineList, VertexBufferOffset, m_PrimitiveCount);
            } 
        }



        /// <summary>
        /// Draws the Axis labels horizontally and without tilt
        /// </summary>
        private void DrawLabels(ChartAxis axis) {
            // Recomputes the same modes and tic sign as the fill so that labels sit on the same
            // side as the tics.
            double xFactor = axis.XFactor;
            double xOffset = axis.XOffset;
            double yFactor = axis.YFactor;
            double yOffset = axis.YOffset;
            int horizontalMode = (xFactor == 0 ? 1 : 0);
            int verticalMode = (yFactor == 0 ? 1 : 0);

            int k = (horizontalMode == 1 ? -1 : 1);

            if (!axis.AxisStyle.StandardTicDirection) {
                k = k * -1;
            }

			Sprite sprite = DirectXAccess.FontSprite;
			if (axis.AxisStyle.DrawLabels)
            {
                // ObjectSpace makes the sprite use the device's world transform. The annotation
                // rotation below relies on this, since it works through SetTransform.
                sprite.Begin( SpriteFlags.ObjectSpace );

                float width = axis.AxisStyle.BufferedMaxLabelWidth;
                int height = axis.AxisStyle.BufferedLabelHeight;
                // Distance from the axis to the label box: the label gap plus the tic length,
                // signed like the tics.
                int additional = k * (axis.AxisStyle.OffsetLabel + axis.AxisStyle.LabelTicLength);

                // With the direction reversed and labels placed along Y, the box must end at the
                // offset rather than start there. Example: gap 2, tic 6, height 12 gives -8 - 12 =
                // -20, so the box spans from 20 to 8 units before the axis.
                if (!axis.AxisStyle.StandardTicDirection && yFactor == 0)
                    additional -= height;
 
                Rectangle r = new Rectangle();
                DrawTextFormat textAlignment = DrawTextFormat.Center;
                // In horizontalMode with the standard direction, the box is shifted left by its
                // full width and right-aligned, so the text ends at the offset. When reversed, it
                // starts at the offset and is left-aligned.
                int additionalAlign = (axis.AxisStyle.StandardTicDirection ? (int)width : 0);

                if (horizontalMode == 1)
                    textAlignment = (axis.AxisStyle.StandardTicDirection ? DrawTextFormat.Right : DrawTextFormat.Left);


                List<DrawingListItems> list = axis.ScalingHelper.DrawingList;
                foreach (DrawingListItems item in list)
                {
                    if (item.HasLabel)
                    {
                        // Centres the box on its tic: by half the width in verticalMode and by
                        // half the height (integer division) in horizontalMode. The mode then
                        // picks which axis receives the label offset.
                        r.X = (int)((item.Position - axis.MinValue) * xFactor + xOffset - (width / 2) * verticalMode) + (additional - additionalAlign) * horizontalMode;
                        r.Width = (int)width;
                        r.Y = (int)((item.Position - axis.MinValue) * yFactor + yOffset - (height / 2) * horizontalMode) + additional * verticalMode;
                        r.Height = height;

                        m_LabelFont.DrawString(sprite, item.Label, r, textAlignment, (Color4)axis.AxisStyle.LabelColor);
                    }
                }

                sprite.End();
            }

            if (axis.AxisStyle.DrawAnnotation)
            {
                bool needToResetMatrix = false;
                DrawTextFormat format = DrawTextFormat.Center;

                // Near maps to Left and Far maps to Right. Any other value keeps Center.
                switch (axis.AxisStyle.AnnotationAlignment)
                {
                    case StringAlignment.Near:
                        format = DrawTextFormat.Left;
                        break;
                    case StringAlignment.Center:
                        // NO-OP: Center is the default.
                        break;
                    case StringAlignment.Far:
                        format = DrawTextFormat.Right;
                        break;
                    default:
                        // Fall back to center.
                        break;
                }

                Matrix oldMatrix = SlimDX.Matrix.Identity;
                // The annotation rectangle is relative to the axis, so it is moved by the axis
                // position.
                Rectangle rect = Utils.RectangleFtoRectangle(axis.AxisStyle.AnnotationRectangle);
                
                rect.Offset(axis.Position.Location);


                // The text is turned when the annotation should run along an axis laid out in X,
                // or across one laid out in Y.
                if ((verticalMode == 0 && axis.AxisStyle.AnnotationDirection == AxisAnnoationDirection.Parallel) ||
                    (verticalMode == 1 && axis.AxisStyle.AnnotationDirection == AxisAnnoationDirection.Orthogonal))
                {
                    Point center = Utils.SwitchRectangleDirection(ref rect);

                    oldMatrix = DirectXAccess.Device.GetTransform(TransformState.World);
                    // Moves the rectangle's centre to the origin, rotates -90 degrees about Z,
                    // moves it back, and then applies the previous world transform. The previous
                    // transform is restored after drawing.
                    Matrix mat = SlimDX.Matrix.Translation(-center.X, -center.Y, 0.0f) *
                                SlimDX.Matrix.RotationZ(-m_cRotation90Degree) *
                                SlimDX.Matrix.Translation(center.X, center.Y, 0.0f) *
                                oldMatrix;

                    DirectXAccess.Device.SetTransform(TransformState.World, mat);
                    needToResetMatrix = true;
                }
                else if (verticalMode == 0)
                {
                    // An unturned annotation when verticalMode is 0 is always right-aligned,
                    // overriding AnnotationAlignment.
                    format = DrawTextFormat.Right;
                }


                sprite.Begin( SpriteFlags.ObjectSpace );
                m_AnnotationFont.DrawString( sprite, axis.AxisStyle.AnnotationText, rect, format, (Color4)axis.AxisStyle.AnnotationColor );
                sprite.End();

                if (needToResetMatrix)
                {
                    DirectXAccess.Device.SetTransform(TransformState.World, oldMatrix);
                }
            }
        }

        /// <summary>
        /// Draw the Axis which includes vertical- or horizontal lines and strings
        /// </summary>
        /// <param name="rect">Plotting area rectangle</param>
		public override void Draw( Rectangle rect, UpdateReason updateReason ) {
            // Nothing is drawn in SaveResourcesMode. The base drawing runs before the axis lines
            // and text.
            if (SaveResourcesMode)
                return;

            base.Draw(rect, updateReason);

            ChartAxis.AxisStyles axisStyle = Axis.AxisStyle;
            
            // Draw lines
            if (axisStyle.DrawScale)
                this.DrawLines(Axis);

            // Draw text: DrawLabels also draws the caption
            if (axisStyle.DrawLabels || axisStyle.DrawAnnotation)
            {
                // The scissor rectangle is in render-target pixels while Axis.Position is before
                // the world transform. It is therefore shifted by the transform's translation
                // (M41, M42), and negative corners are clamped to 0.
                Matrix mat = DirectXAccess.Device.GetTransform(TransformState.World);

                if (m_LabelClippingEnabled)
                {
                    Rectangle rClipping = Axis.Position;
                    rClipping.Offset((int)mat.M41, (int)mat.M42);
                    if (rClipping.X < 0)
                        rClipping.X = 0;
                    if (rClipping.Y < 0)
                        rClipping.Y = 0;

                    DirectXAccess.Device.ScissorRect = rClipping;
                    DirectXAccess.Device.SetRenderState(RenderState.ScissorTestEnable, true);
                }

                    DrawLabels(Axis);

                if (m_LabelClippingEnabled)
                {
                    // The scissor test is switched off again so that later drawing is not clipped
                    // to this axis.
                    DirectXAccess.Device.SetRenderState(RenderState.ScissorTestEnable, false);
                }
            }
        }

		// Fill any needed sources in vertex buffers
		public override void Render( Rectangle rect, UpdateReason updateReason ) {
            // Neither the vertex buffer nor the fonts are touched while resources are being saved
            // or the layout is locked.
            if (SaveResourcesMode || BaseElement.ChartContainer.LayoutLocked)
                return;

            base.Render( rect, updateReason );
 
            FillVertexBufferAxis(rect);

            // Label text is preloaded only after a scaling change, when preloading is enabled and
            // labels are shown. Each label is preloaded while holding a lock on this instance.
            if (updateReason == UpdateReason.Action_AxisScalingChanged && m_PreloadAxisLabels && Axis.AxisStyle.DrawLabels)
            {
                if (m_LabelFont != null)
                {
                    List<DrawingListItems> list = Axis.ScalingHelper.DrawingList;
                    foreach (DrawingListItems item in list)
                    {
                        if (item.HasLabel)
                        {
                            bool lockTaken = false;
                            try
                            {
                                System.Threading.Monitor.Enter(this, ref lockTaken);
                                m_LabelFont.PreloadText(item.Label);
                            }
                            finally
                            {
                                if (lockTaken) System.Threading.Monitor.Exit(this);
                            }
                        }
                    }
                }
                if (m_AnnotationFont != null)
                {
                    m_AnnotationFont.PreloadText(Axis.AxisStyle.AnnotationText);
                }
            }
        }
        
		/// <summary>
		/// Fonts are unregistered only when DirectXAccess exists. The font-change handler is then
		/// removed before the base disposal.
		/// </summary>
		public override void Dispose() {
			if ( m_LabelFont != null && DirectXAccess != null) {
				DirectXAccess.FontManager.UnregisterFont(m_LabelFont);
			} 
			if (m_AnnotationFont != null && DirectXAccess != null) {
				DirectXAccess.FontManager.UnregisterFont( m_AnnotationFont );
			}
            DirectXAccess.FontManager.OnFontChanged -= FontManager_OnFontChanged;
            base.Dispose();

        }

        /// <summary>
        /// Grows whenever more vertices are needed, but shrinks only when more than
        /// m_BufferResizeFactor slots would sit unused. The new size is the next multiple above the
        /// count: 22 becomes 250, 250 becomes 500, and 240 with a current size of 500 becomes 250.
        /// </summary>
        private void ResizeVertexBufferIfNecessary(int newVertexBufferCount) {
            // Resize the VertexBuffer only if the user has resized the chart extensively
            if ((newVertexBufferCount > m_VertexBufferSize) || (newVertexBufferCount < m_VertexBufferSize - m_BufferResizeFactor)) {
                m_VertexBufferSize = (newVertexBufferCount / m_BufferResizeFactor + 1) * m_BufferResizeFactor;
                this.ResizeVertexBufferPositionColor();
            }
        }

        protected override void CalculateInitialVertexBufferSize() {
            // Uses the exact count without rounding, so a first fill with the same count does not
            // resize.
            m_VertexBufferSize = Axis.ScalingHelper.DrawingList.Count*2 + 2;
        }

        private ChartAxis Axis {
            // The cast throws if the base element is not a ChartAxis.
            get {   return (ChartAxis)this.BaseElement; }
        }
    }
}
