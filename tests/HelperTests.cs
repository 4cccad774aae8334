/*
 * Exercises the library's static helpers and small classes directly against the recording device,
 * with no elements involved. Most tests clear the device's records, wrap one call in
 * BeginScene/EndScene, and check the vertices, primitive types and render states it leaves behind.
 * Several tests also check that a helper restores state it changed, such as the vertex format, the
 * bound texture, the render target and the transforms. The last tests cover the BinaryFormatter
 * round trip of the render options, and how Device9Settings.CheckDeviceCapabilities adjusts
 * requested creation flags and multisampling.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SlimDX;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    /// <summary>
    /// The public library parts a program calls directly: primitives, clipping, the surface renderer,
    /// point textures and the saved settings.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Keeps only the screen positions of a draw's coloured vertices, so tests can compare them
        /// as points.
        /// </summary>
        static PointF[] Points(DrawRecord draw)
        {
            return draw.Vertices<ColoredVertex>().Select(v => new PointF(v.X, v.Y)).ToArray();
        }

        static PointF P(float x, float y)
        {
            return new PointF(x, y);
        }

        [Fact]
        public void RectangleIsDrawnAsTwoTrianglesAndTheVertexFormatIsRestored()
        {
            using (TestChart chart = new TestChart())
            {
                Device device = chart.Device;
                device.ClearRecords();
                // The format is set to Position on purpose, so the final assertion can show that
                // DrawRectangle puts back whatever format the caller had.
                device.VertexFormat = VertexFormat.Position;
                device.BeginScene();
                DXPrimitiveDrawing.DrawRectangle(device, new Rectangle(10, 20, 30, 40), Color.Red);
                device.EndScene();

                DrawRecord draw = device.Draws.Single();
                Assert.Equal(PrimitiveType.TriangleList, draw.PrimitiveType);
                Assert.Equal(2, draw.PrimitiveCount);
                Assert.Equal(ColoredVertex.Format, draw.VertexFormat);
                // Two triangles of three vertices each. Unlike the element background, the far
                // corners are 10 + 30 = 40 and 20 + 40 = 60, with no minus one.
                Assert.Equal(new[] { P(10, 20), P(40, 60), P(10, 60), P(40, 60), P(10, 20), P(40, 20) }, Points(draw));
                Assert.All(draw.Vertices<ColoredVertex>(), v => Assert.Equal(Color.Red.ToArgb(), v.Color));
                Assert.Equal(VertexFormat.Position, device.VertexFormat);
            }
        }

        [Fact]
        public void LinesExtendStraightLinesByOnePixel()
        {
            using (TestChart chart = new TestChart())
            {
                Device device = chart.Device;
                device.ClearRecords();
                device.BeginScene();
                DXPrimitiveDrawing.DrawLine(device, 10, 20, 50, 20, Color.Blue);
                DXPrimitiveDrawing.DrawLine(device, 10, 20, 10, 50, Color.Blue);
                DXPrimitiveDrawing.DrawLine(device, 10, 20, 50, 60, Color.Blue);
                DXPrimitiveDrawing.DrawLineNotTransformed(device, 10, 20, 50, 20, Color.Blue);
                DXPrimitiveDrawing.DrawLineNotTransformed(device, 10, 20, 50, 60, Color.Blue);
                device.EndScene();

                Assert.All(device.Draws, d => Assert.Equal(PrimitiveType.LineList, d.PrimitiveType));
                // A horizontal line from x 10 to 50 ends at 51, and a vertical one from y 20 to 50
                // ends at 51, one pixel past the end point. The diagonal at index 2 keeps its end
                // points.
                Assert.Equal(new[] { P(10, 20), P(51, 20) }, Points(device.Draws[0]));
                Assert.Equal(new[] { P(10, 20), P(10, 51) }, Points(device.Draws[1]));
                Assert.Equal(new[] { P(10, 20), P(50, 60) }, Points(device.Draws[2]));
                // DrawLineNotTransformed follows the same rule: straight lines gain one pixel,
                // diagonals do not.
                Assert.Equal(new[] { P(10, 20), P(51, 20) }, Points(device.Draws[3]));
                Assert.Equal(new[] { P(10, 20), P(50, 60) }, Points(device.Draws[4]));
            }
        }

        [Fact]
        public void BitmapAndTextureAreDrawnAsTexturedQuadsAndTheTextureIsUnbound()
        {
            using (TestChart chart = new TestChart())
            using (Bitmap bitmap = new Bitmap(8, 4))
            {
                DirectXAccess dx = chart.Chart.DirectXAccess;
                Device device = chart.Device;
                // The texture is 16 by 2, so it can be told apart from the 8 by 4 bitmap by its
                // width.
                Texture texture = DXUtils.TextureFromBitmap(device, new Bitmap(16, 2));
                device.ClearRecords();
                // The declaration is cleared first, so any declaration on the recorded draws must
                // have been set by the drawing calls themselves.
                device.VertexDeclaration = null;
                device.BeginScene();
                DXPrimitiveDrawing.DrawBitmap(dx, bitmap, 10, 20, 30, 40, Color.White);
                DXPrimitiveDrawing.DrawTexture(dx, texture, new Rectangle(10, 20, 30, 40), Color.White);
                device.EndScene();

                Assert.Equal(2, device.Draws.Count);
                // DrawBitmap builds a texture the size of the bitmap (8 by 4), while DrawTexture
                // draws the given texture object itself.
                SurfaceDescription size = device.Draws[0].Texture.GetSurfaceLevel(0).Description;
                Assert.Equal(new[] { 8, 4 }, new[] { size.Width, size.Height });
                Assert.Same(texture, device.Draws[1].Texture);
                Assert.Equal(16, texture.GetSurfaceLevel(0).Description.Width);
                for (int i = 0; i < 2; i++)
                {
                    DrawRecord draw = device.Draws[i];
                    Assert.Equal(PrimitiveType.TriangleStrip, draw.PrimitiveType);
                    Assert.Equal(2, draw.PrimitiveCount);
                    // The declaration DrawTexture sets matches TextureColorVertex: position, texture, colour.
                    Assert.Equal(new short[] { 0, 12, 20 }, draw.VertexDeclaration.Elements.Take(3).Select(e => e.Offset));
                    // The bitmap quad starts at (10, 20), but the texture quad is shifted one
                    // pixel up and left to (9, 19). Both keep the 30 by 40 size.
                    float x = 10 - i, y = 20 - i;
                    Assert.Equal(new[] { x, y, 0, 0, x, y + 40, 0, 1, x + 30, y, 1, 0, x + 30, y + 40, 1, 1 },
                        draw.Vertices<TextureColorVertex>().SelectMany(v => new[] { v.X, v.Y, v.U, v.V }));
                }
                // Texture stage 0 is empty after both calls, so later untextured draws are not
                // tinted by a leftover texture.
                Assert.Null(device.GetTexture(0));
            }
        }

        [Fact]
        public void StencilClippingMarksTheRectanglesThenPassesOnlyMarkedPixels()
        {
            using (TestChart chart = new TestChart())
            {
                Device device = chart.Device;
                device.ClearRecords();
                device.BeginScene();
                DXClipping.SetClipRectangle(device, new[] { new Rectangle(10, 20, 30, 40), new Rectangle(60, 5, 10, 10) });
                device.EndScene();

                // One marking draw per rectangle, in the order the rectangles were given.
                Assert.Equal(2, device.Draws.Count);
                // The first rectangle (10, 20, 30, 40) is marked from (9, 19) to (39, 59): the
                // start moves back one pixel, and the end is 10 + 30 - 1 and 20 + 40 - 1. The
                // second rectangle's start moves likewise from (60, 5) to (59, 4).
                Assert.Equal(P(9, 19), Points(device.Draws[0])[0]);
                Assert.Equal(P(39, 59), Points(device.Draws[0])[1]);
                Assert.Equal(P(59, 4), Points(device.Draws[1])[0]);
                // After marking, the stencil test compares Equal against the reference, leaves the
                // stencil unchanged on pass, and turns colour writes back on. Later drawing
                // therefore shows only where the stencil holds the reference value.
                Assert.True(device.GetRenderState<bool>(RenderState.StencilEnable));
                Assert.Equal(Compare.Equal, device.GetRenderState<Compare>(RenderState.StencilFunc));
                Assert.Equal(7, device.GetRenderState<int>(RenderState.StencilRef));
                Assert.Equal(StencilOperation.Keep, device.GetRenderState<StencilOperation>(RenderState.StencilPass));
                Assert.Equal(ColorWriteEnable.All, device.GetRenderState<ColorWriteEnable>(RenderState.ColorWriteEnable));

                DXClipping.ResetClipRectangle(device);
                Assert.False(device.GetRenderState<bool>(RenderState.StencilEnable));
            }
        }

        [Fact]
        public void ClipPlanesKeepOnlyTheRectangle()
        {
            using (TestChart chart = new TestChart())
            {
                Device device = chart.Device;
                DXUtils.SetClipRectangle(device, new Rectangle(10, 20, 30, 40));
                Plane[] planes = Enumerable.Range(0, 4).Select(device.GetClipPlane).ToArray();
                // A point is kept when it lies on the non-negative side of all four planes. Only
                // A, B and D are used because the points lie at z = 0.
                Func<float, float, bool> kept = (x, y) => planes.All(p => p.A * x + p.B * y + p.D >= 0);

                // The mask covers the enable bits of planes 0 to 3, the four planes read above.
                Assert.NotEqual(0, device.GetRenderState<int>(RenderState.ClipPlaneEnable) & 15);
                // (25, 40) is inside the rectangle, which spans 10 to 40 across and 20 to 60 down.
                // The four points that follow each step outside one side.
                Assert.True(kept(25, 40));
                Assert.False(kept(5, 40));
                Assert.False(kept(45, 40));
                Assert.False(kept(25, 15));
                Assert.False(kept(25, 65));

                DXUtils.ResetClipRectangle(device);
                Assert.Equal(0, device.GetRenderState<int>(RenderState.ClipPlaneEnable));
                DXUtils.SetClipRectangle(device, new Rectangle(10, 20, 30, 40));
                // Setting an empty rectangle after a real one turns all clip planes off, as
                // ResetClipRectangle does.
                DXUtils.SetClipRectangle(device, Rectangle.Empty);
                Assert.Equal(0, device.GetRenderState<int>(RenderState.ClipPlaneEnable));
            }
        }

        [Fact]
        public void SurfaceRendererRendersIntoItsOwnTargetAndCopiesToTheBackBuffer()
        {
            using (TestChart chart = new TestChart())
            {
                // Drawing once first gives the device the chart's normal view, projection and
                // render target, which End must restore.
                Device device = chart.Draw();
                Matrix view = device.GetTransform(TransformState.View);
                Matrix projection = device.GetTransform(TransformState.Projection);
                Surface target = device.GetRenderTarget(0);
                SurfaceRenderer renderer = new SurfaceRenderer(chart.Chart.DirectXAccess, new Rectangle(5, 5, 40, 20));
                device.ClearRecords();

                // Begin switches to the renderer's own 40 by 20 surface and clears only that
                // surface, once.
                renderer.Begin();
                Surface own = device.GetRenderTarget(0);
                Assert.NotSame(target, own);
                Assert.Equal(new[] { 40, 20 }, new[] { own.Description.Width, own.Description.Height });
                Assert.Same(own, device.Clears.Single().RenderTarget);
                Assert.Equal(Matrix.OrthoLH(40, 20, 0.5f, 10000f), device.GetTransform(TransformState.Projection));
                // The camera looks down from z = 5 onto the surface centre, (40 - 1) / 2 = 19.5
                // and (20 - 1) / 2 = 9.5. The up vector (0, -1, 0) makes y grow downward, as in
                // screen pixels.
                Assert.Equal(Matrix.LookAtLH(new Vector3(19.5f, 9.5f, 5), new Vector3(19.5f, 9.5f, 0), new Vector3(0, -1, 0)),
                    device.GetTransform(TransformState.View));
                renderer.End();

                Assert.Same(target, device.GetRenderTarget(0));
                Assert.Equal(view, device.GetTransform(TransformState.View));
                Assert.Equal(projection, device.GetTransform(TransformState.Projection));

                // Draw copies the whole own surface, from (0, 0) with size 40 by 20, into the
                // rectangle at (5, 5) on the original target.
                renderer.Draw();
                StretchRecord copy = device.Stretches.Single();
                Assert.Same(own, copy.Source);
                Assert.Same(target, copy.Destination);
                Assert.Equal(new Rectangle(0, 0, 40, 20), copy.SourceRectangle);
                Assert.Equal(new Rectangle(5, 5, 40, 20), copy.DestinationRectangle);
                renderer.Dispose();

                // Without a rectangle it takes the size of the window's back buffer.
                renderer = new SurfaceRenderer(chart.Chart.DirectXAccess);
                renderer.Begin();
                // The TestChart window's back buffer is 400 by 300, so the renderer's surface has
                // that size.
                Assert.Equal(new[] { 400, 300 }, new[] { device.GetRenderTarget(0).Description.Width, device.GetRenderTarget(0).Description.Height });
                renderer.End();
                renderer.Dispose();
            }
        }

        [Fact]
        public void PointTexturesHaveTheAskedSizeForEveryStyle()
        {
            using (TestChart chart = new TestChart())
            {
                foreach (SignalPointStyle style in Enum.GetValues(typeof(SignalPointStyle)))
                {
                    // Every style, queried at size 9, gives a 9 by 9 texture.
                    SurfaceDescription size = SignalPointHelper.CreatePointTexture(chart.Device, style, 9).GetSurfaceLevel(0).Description;
                    Assert.Equal(new[] { 9, 9 }, new[] { size.Width, size.Height });
                }
            }
        }

        [Fact]
        public void RenderOptionsComeBackThroughSerialization()
        {
            using (TestChart chart = new TestChart())
            {
                DirectXAccess dx = chart.Chart.DirectXAccess;
                // Each flag is flipped from its default, so a round trip that fell back to
                // defaults would fail the comparison.
                dx.DeleteInvalidBackgroundOnly = !dx.DeleteInvalidBackgroundOnly;
                dx.PresentInvalidBackgroundOnly = !dx.PresentInvalidBackgroundOnly;
                dx.DrawIntersectionsObjectsOnly = !dx.DrawIntersectionsObjectsOnly;
                dx.UseAdvancedInvalidation = !dx.UseAdvancedInvalidation;
                dx.UseOrthogonalProjection = !dx.UseOrthogonalProjection;
                dx.ProjectionAngle = 30;

                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, dx);
                stream.Position = 0;
                // The stream is rewound to 0 before reading, because Serialize leaves the position
                // at the end of what it wrote.
                DirectXAccess copy = (DirectXAccess)formatter.Deserialize(stream);

                // The expected angle is the double 30.0. Boxed values compare by type as well, so
                // a boxed int 30 would not match.
                Assert.Equal(
                    new object[] { dx.DeleteInvalidBackgroundOnly, dx.PresentInvalidBackgroundOnly, dx.DrawIntersectionsObjectsOnly,
                        dx.UseAdvancedInvalidation, dx.UseOrthogonalProjection, 30.0 },
                    new object[] { copy.DeleteInvalidBackgroundOnly, copy.PresentInvalidBackgroundOnly, copy.DrawIntersectionsObjectsOnly,
                        copy.UseAdvancedInvalidation, copy.UseOrthogonalProjection, copy.ProjectionAngle });
            }
        }

        /// <summary>
        /// Stores the desired creation flags and multisampling, runs the capability check on a new
        /// Direct3D object, and returns the settings holding the values actually chosen.
        /// </summary>
        static Device9Settings Checked(CreateFlags flags, MultisampleType type, int quality)
        {
            Device9Settings settings = new Device9Settings();
            settings.DesiredCreateFlags = flags;
            settings.DesiredMultiSampleType = type;
            settings.DesiredMultiSampleQualityLevel = quality;
            settings.CheckDeviceCapabilities(new Direct3D());
            return settings;
        }

        [Fact]
        public void DeviceCapabilitiesFollowTheRequestWhereTheDeviceAllows()
        {
            CreateFlags hardware = CreateFlags.Multithreaded | CreateFlags.HardwareVertexProcessing;
            Device9Settings none = Checked(CreateFlags.SoftwareVertexProcessing, MultisampleType.None, 0);
            // FpuPreserve is added to whatever flags are requested.
            Assert.Equal(CreateFlags.FpuPreserve | CreateFlags.SoftwareVertexProcessing, none.CreateFlags);
            Assert.Equal(new object[] { MultisampleType.None, 0 }, new object[] { none.MultiSampleType, none.MultiSampleQualityLevel });
            // When hardware and software vertex processing are both requested, only the hardware
            // flags remain, plus FpuPreserve.
            Assert.Equal(CreateFlags.FpuPreserve | hardware,
                Checked(hardware | CreateFlags.SoftwareVertexProcessing, MultisampleType.None, 0).CreateFlags);

            Device9Settings four = Checked(hardware, MultisampleType.FourSamples, int.MaxValue);
            // A quality level of int.MaxValue is lowered to 1 for four samples, while NonMaskable
            // keeps the requested level 2.
            Assert.Equal(new object[] { MultisampleType.FourSamples, 1 }, new object[] { four.MultiSampleType, four.MultiSampleQualityLevel });
            Device9Settings capped = Checked(hardware, MultisampleType.NonMaskable, 2);
            Assert.Equal(new object[] { MultisampleType.NonMaskable, 2 }, new object[] { capped.MultiSampleType, capped.MultiSampleQualityLevel });
            // ThirteenSamples is replaced by EightSamples at quality 1.
            Device9Settings unsupported = Checked(hardware, MultisampleType.ThirteenSamples, 0);
            Assert.Equal(new object[] { MultisampleType.EightSamples, 1 },
                new object[] { unsupported.MultiSampleType, unsupported.MultiSampleQualityLevel });
        }
    }
}
