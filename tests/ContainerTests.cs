/*
 * Checks how containers place and clip their children. A child is drawn with a world translation
 * to its container's window origin, and with a scissor that is the overlap of its clipping
 * containers. A scroll container also shifts its children by its view. After each container,
 * scissor and translation are restored for siblings and later draws. A probe element records the
 * scissor in force when it is drawn, and the last test checks the inverted blending of cursor
 * lines and how it is restored.
 */
using System.Drawing;
using System.Linq;
using SlimDX.Direct3D9;
using torneTec.Visualization.Instruments.XChart;
using Xunit;

namespace XChart.Tests
{
    public class ContainerTests
    {
        /// <summary>
        /// An element that notes the scissor in force when it is drawn (empty when scissoring is off).
        /// </summary>
        sealed class ScissorProbe : LayoutManager
        {
            /// <summary>
            /// The scissor in window pixels, or empty when scissor testing was off.
            /// </summary>
            public Rectangle Scissor;

            public override void Draw(Rectangle rect, UpdateReason updateReason)
            {
                Device device = ChartContainer.DirectXAccess.Device;
                Scissor = device.GetRenderState<bool>(RenderState.ScissorTestEnable) ? device.ScissorRect : Rectangle.Empty;
                base.Draw(rect, updateReason);
            }
        }

        [Fact]
        public void ChildrenAreTranslatedAndClippedToTheirContainers()
        {
            using (TestChart chart = new TestChart())
            {
                ContainerElement outer = chart.Add(new ContainerElement { ClippingEnabled = true }, new Rectangle(100, 50, 200, 100));
                // Child positions are relative to their container: inner sits at (280, 60) in the
                // window.
                ContainerElement inner = new ContainerElement { Position = new Rectangle(180, 10, 50, 50), ClippingEnabled = true };
                outer.VisualElements.Add(inner);
                ScissorProbe child = new ScissorProbe { Position = new Rectangle(5, 5, 20, 20) };
                inner.VisualElements.Add(child);
                ScissorProbe sibling = new ScissorProbe { Position = new Rectangle(0, 0, 10, 10) };
                outer.VisualElements.Add(sibling);

                Device device = chart.Draw();
                // The third recorded draw is taken as the child's; its translation is inner's
                // window origin, not the child's own (285, 65).
                DrawRecord childDraw = device.Draws[2];
                Assert.Equal(280f, childDraw.World.M41);
                Assert.Equal(60f, childDraw.World.M42);
                // The child is clipped to the overlap of both containers, the sibling to the outer one.
                Assert.Equal(new Rectangle(280, 60, 20, 50), child.Scissor);
                Assert.Equal(new Rectangle(100, 50, 200, 100), sibling.Scissor);
                // The frame ends with scissoring off and no translation left in the world
                // transform.
                Assert.False(device.GetRenderState<bool>(RenderState.ScissorTestEnable));
                Assert.Equal(0f, device.GetTransform(TransformState.World).M41);
            }
        }

        [Fact]
        public void AScrollContainerShowsItsChildrenShiftedByTheView()
        {
            using (TestChart chart = new TestChart())
            {
                ContainerElement parent = chart.Add(new ContainerElement { ClippingEnabled = true }, new Rectangle(90, 40, 200, 100));
                // In the window the scroll container covers (240, 50, 80, 40).
                ScrollContainer scroll = new ScrollContainer { ClippingEnabled = true, Position = new Rectangle(150, 10, 80, 40) };
                parent.VisualElements.Add(scroll);
                ScissorProbe child = new ScissorProbe { Position = new Rectangle(40, 0, 10, 10) };
                scroll.VisualElements.Add(child);
                ScissorProbe sibling = new ScissorProbe { Position = new Rectangle(0, 0, 10, 10) };
                parent.VisualElements.Add(sibling);
                // The view starts at x 40, so the content shifts 40 pixels left.
                scroll.ViewRectangle = new Rectangle(40, 0, 80, 40);

                Device device = chart.Draw();
                // 240 - 40: the container's origin less the view offset.
                Assert.Equal(200f, device.Draws[2].World.M41);
                // The child is clipped to the overlap with the parent's clip, which holds again after the scroll container.
                Assert.Equal(new Rectangle(240, 50, 50, 40), child.Scissor);
                Assert.Equal(new Rectangle(90, 40, 200, 100), sibling.Scissor);

                // A partial draw reaches the child through the view: only x 240..250 of the window.
                device.ClearRecords();
                chart.Chart.DrawImmediately(new Rectangle(240, 50, 5, 5), UpdateReason.Draw_Invalide, true, false);
                Assert.Equal(3, device.Draws.Count);
            }
        }

        [Fact]
        public void CursorLinesDrawInvertedAndRestoreTheBlending()
        {
            using (TestChart chart = new TestChart())
            {
                XAxisLine xLine = chart.Add(new XAxisLine { DrawInvertedBackground = true }, new Rectangle(50, 0, 1, 100));
                YAxisLine yLine = chart.Add(new YAxisLine { DrawInvertedBackground = true }, new Rectangle(0, 50, 100, 1));
                Device device = chart.Draw();
                // Every recorded draw, for both lines, used the inverting source blend.
                Assert.All(device.Draws, d => Assert.Equal(Blend.InverseDestinationColor, d.GetRenderState<Blend>(RenderState.SourceBlend)));
                // Afterwards the usual alpha blending is back.
                Assert.Equal(Blend.SourceAlpha, device.GetRenderState<Blend>(RenderState.SourceBlend));
                Assert.Equal(Blend.InverseSourceAlpha, device.GetRenderState<Blend>(RenderState.DestinationBlend));
            }
        }
    }
}
