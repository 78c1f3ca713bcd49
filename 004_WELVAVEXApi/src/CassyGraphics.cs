using System;
using System.Drawing;
using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Board graphics class.
    /// </summary>
    internal class BoxGraphics
    {
        #region Public Properties

        /// <summary>
        /// Gets the rectangle of the device.
        /// </summary>
        public Rectangle FullRect
        {
            // This and every other geometry member return empty values, so nothing drawn with them
            // has a size.
            get { return new Rectangle(); }
        }

        /// <summary>
        /// Gets the center point of the rectangle of the device.
        /// </summary>
        public Point FullCenter { get { return new Point(); } }

        /// <summary>
        /// Gets a rectangle of the small box in the middle of the device.
        /// </summary>
        public Rectangle SmallBox { get { return new Rectangle(); } }

        /// <summary>
        /// Gets a rectangle of the big box around Pocket-CASSY.
        /// </summary>
        public Rectangle BigBox { get { return new Rectangle(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the wave form input channel A over the 19mm jack.
        /// </summary>
        public Point SocketI { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the voltage input channel A over the 19mm jack.
        /// </summary>
        public Point SocketU { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the ground voltage over the 19mm jack.
        /// </summary>
        public Point SocketGnd { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the wave form input channel B over the 19mm jack.
        /// </summary>
        public Point SocketI2 { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the voltage input channel B over the 19mm jack.
        /// </summary>
        public Point SocketU2 { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the ground voltage channel B over the 19mm jack.
        /// </summary>
        public Point SocketGnd2 { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the wave form input channel A over the 19mm jack close to top.
        /// </summary>
        public Point SocketMobileI { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the voltage input channel A over the 19mm jack close to top.
        /// </summary>
        public Point SocketMobileU { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the ground voltage over the 19mm jack close to top.
        /// </summary>
        public Point SocketMobileGnd { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the wave form input channel A over the 19mm jack close to bottom.
        /// </summary>
        public Point SocketMobileIGnd { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the voltage input channel A over the 19mm jack close to bottom.
        /// </summary>
        public Point SocketMobileUGnd { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the internal resistor (1 Ohm) over the 19mm jack.
        /// </summary>
        public Point SocketR { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the internal resistor (330 Ohm) over the 19mm jack.
        /// </summary>
        public Point SocketS { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the internal resistor (330 Ohm) over the 19mm jack for the channel A.
        /// </summary>
        public Point SocketS1 { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the internal resistor (330 Ohm) over the 19mm jack for the channel B.
        /// </summary>
        public Point SocketS2 { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the source voltage under the 4mm jack.
        /// </summary>
        public Point UipSocketU { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the source current under the 4mm jack.
        /// </summary>
        public Point UipSocketI { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the P.A. text. 
        /// </summary>
        public Point UipText { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the ground voltage under the 4mm jack.
        /// </summary>
        public Point UipSocketGndU { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the ground current under the 4mm jack.
        /// </summary>
        public Point UipSocketGndI { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the storage voltage over the 19mm jack.
        /// </summary>
        public Point SocketM { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the storage voltage over the 19mm jack for the channel A.
        /// </summary>
        public Point SocketM1 { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the storage voltage over the 19mm jack for the channel B.
        /// </summary>
        public Point SocketM2 { get { return new Point(); } }

        /// <summary>
        /// Gets the size of the XY direction for 19mm.
        /// </summary>
        public Size X19mm { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the Y direction for 19mm.
        /// </summary>
        public Size Y19mm { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the XY direction for 19mm devided 2.
        /// </summary>
        public Size X19mmDiv2 { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the Y direction for 19mm devided 2.
        /// </summary>
        public Size Y19mmDiv2 { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the Y direction for 19mm devided 5.
        /// </summary>
        public Size Y19mmDiv5 { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the X direction for the 19mm sensor jack.
        /// </summary>
        private Size X19mmSensor { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the Y direction for the 19mm sensor jack.
        /// </summary>
        private Size Y19mmSensor { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the XY direction for 25mm.
        /// </summary>
        public Size X25mm { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the Y direction for 25mm.
        /// </summary>
        public Size Y25mm { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the XY direction for 25mm devided 2.
        /// </summary>
        public Size X25mmDiv2 { get { return new Size(); } }

        /// <summary>
        /// Gets the size of the Y direction for 25mm devided 2.
        /// </summary>
        public Size Y25mmDiv2 { get { return new Size(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the source voltage under the 25mm jack.
        /// </summary>
        public Point JwmSocketU { get { return new Point(); } }


        /// <summary>
        /// Gets the center point of the rectangle for the input connector.
        /// </summary>
        public Point JwmInput { get { return new Point(); } }

        /// <summary>
        /// Gets the center point of the rectangle for the output connector.
        /// </summary>
        public Point JwmOutput { get { return new Point(); } }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.BoxGraphics"/> class.
        /// </summary>
        /// <param name="g">CASSY graphics.</param>
        /// <param name="rect">Rectangle of the device.</param>
        /// <param name="cassy">CASSY device instance.</param>
        public BoxGraphics(CASSYGraphics g, Rectangle rect, CASSY cassy)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Draws the sockets.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="socket">The socket type.</param>
        /// <param name="active">Active if set to <c>true</c>.</param>
        public void DrawSocket(Point pos, Sockets socket, bool active)
        {
        }

        /// <summary>
        /// Draws the ellipse.
        /// </summary>
        /// <param name="pos">The position of the center point of the ellipse.</param>
        /// <param name="size">The size of the ellipse.</param>
        private void DrawEllipse(Point pos, float size)
        {
        }

        /// <summary>
        /// Draws the socket.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="size">The size.</param>
        /// <param name="brush">The brush.</param>
        /// <param name="active">If set to <c>true</c> active.</param>
        private void DrawSocket(Point pos, float size, Brush brush, bool active)
        {
        }
        
        /// <summary>
        /// Draws the symbol.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="layout">The style of the symbol.</param>
        /// <param name="io">The physical quantity on the socket.</param>
        public void DrawSymbol(Point pos, SymbolStyle layout, CASSYIO io)
        {
        }

        /// <summary>
        /// Draws the symbol.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="layout">The style of the symbol.</param>
        /// <param name="quantity">The physical quantity on the socket.</param>
        public void DrawSymbol(Point pos, SymbolStyle layout, CASSYQuantity quantity)
        {
        }

        /// <summary>
        /// Draws the symbol.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="layout">The style of the symbol.</param>
        /// <param name="symbol">The symbol or unit to be drawn.</param>
        private void DrawSymbol(Point pos, SymbolStyle layout, string symbol)
        {
        }

        /// <summary>
        /// Draws the sub d15 connector.
        /// </summary>
        public void DrawSubD15()
        {
        }

        /// <summary>
        /// Draws the box.
        /// </summary>
        /// <param name="box">The rectangle.</param>
        /// <param name="valid">The state valid.</param>
        public void DrawBox(Rectangle box, bool valid)
        {
        }

        /// <summary>
        /// Draws the short circuit.
        /// </summary>
        /// <param name="valid">The state valid.</param>
        public void DrawSensorS(bool valid)
        {
        }

        /// <summary>
        /// Draws the short circuit.
        /// </summary>
        /// <param name="valid">The state valid.</param>
        /// <param name="type">CASSY type.</param>
        public void DrawSensorS(bool valid, CASSYTypes type)
        {
        }

        /// <summary>
        /// Draws the invalid.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        public void DrawInvalid(Rectangle rect)
        {
        }

        /// <summary>
        /// Draws the standard box.
        /// </summary>
        /// <param name="cassyio">Cassyio.</param>
        /// <param name="box">Type the box.</param>
		/// <returns>RectangleF.</returns>
        public Rectangle DrawStandardBox(CASSYIO cassyio, Boxes box)
        {
            return new Rectangle();
        }

        /// <summary>
        /// Draws the rectangle.
        /// </summary>
        /// <param name="pos">The position.</param>
        /// <param name="size">The size.</param>
        /// <param name="brush">The brush.</param>
        public void DrawRectangle(Point pos, Size size, Brush brush)
        {
        }
        #endregion
    }

    /// <summary>
    /// CASSY graphics class.
    /// </summary>
    internal class CASSYGraphics
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at left side (mobile) of channel A.
        /// </summary>
        public Rectangle MobileInputA { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at left side (mobile) of channel B.
        /// </summary>
        public Rectangle MobileInputB { get; set; }
        
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at right side of channel A.
        /// </summary>
        public Rectangle InputA { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at right side of channel B.
        /// </summary>
        public Rectangle InputB { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at left side of channel A.
        /// </summary>
        public Rectangle InputA1 { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at left side of channel B.
        /// </summary>
        public Rectangle InputB1 { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at central area of channel A.
        /// </summary>
        public Rectangle InputA2 { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the inpup socket located at central area of channel B.
        /// </summary>
        public Rectangle InputB2 { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the pocket input.
        /// </summary>
        public Rectangle PocketInput { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the power output.
        /// </summary>
        public Rectangle PowerOutput { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size for the relay source.
        /// </summary>
        public Rectangle RelaySource { get; set; }
        
        /// <summary>
        /// Gets or sets the rectangle size of the device.
        /// </summary>
        public Rectangle FullRect { get; set; }


        /// <summary>
        /// Gets the rectangle size for the inpup socket located at left side of channel A.
        /// </summary>
        public Rectangle PowerAnalyserInputA { get; }

        /// <summary>
        /// Gets the rectangle size for the inpup socket located at left side of channel B.
        /// </summary>
        public Rectangle PowerAnalyserInputB { get; }

        /// <summary>
        /// Gets the rectangle size for the inpup socket located at left side of channel C.
        /// </summary>
        public Rectangle PowerAnalyserInputC { get; }

        /// <summary>
        /// Gets the rectangle size for the inpup socket located at left side of channel D.
        /// </summary>
        public Rectangle PowerAnalyserInputD { get; }

        /// <summary>
        /// Gets the rectangle size for the power analyser output of line 1.
        /// </summary>
        public Rectangle PowerAnalyserOutputU { get; }

        /// <summary>
        /// Gets the rectangle size for the power analyser output of line 2.
        /// </summary>
        public Rectangle PowerAnalyserOutputV { get; }

        /// <summary>
        /// Gets the rectangle size for the power analyser output of line 3.
        /// </summary>
        public Rectangle PowerAnalyserOutputW { get; }

        /// <summary>
        /// Gets the rectangle size for the power analyser output of line 4.
        /// </summary>
        public Rectangle PowerAnalyserOutputX { get; }

        /// <summary>
        /// Gets the rectangle size for the power analyser output of line 5.
        /// </summary>
        public Rectangle PowerAnalyserOutputY { get; }

        /// <summary>
        /// Gets the rectangle size for the machine test output.
        /// </summary>
        public Rectangle MachineTestOutput { get;  }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.CASSYGraphics"/> class.
        /// </summary>
        /// <param name="graphics">The graphics of the device.</param>
        /// <param name="font">The font of the device.</param>
        /// <param name="size">The size of the device.</param>
        /// <param name="cassy">Cassy.</param>
		public CASSYGraphics(Graphics graphics, Font font, Size size, CASSY cassy)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Draws the background.
        /// </summary>
        public void DrawBackground()
        {
        }

        /// <summary>
        /// Draws the background rectangle.
        /// </summary>
        /// <param name="id">The rectangle.</param>
        public void DrawBackgroundRectangle(Rectangle id)
        {
        }

        /// <summary>
        /// Draws the base line.
        /// </summary>
        /// <param name="catnum">The catalogue number.</param>
        public void DrawBaseLine(string catnum)
        {
        }

        /// <summary>
        /// Draws the invalid.
        /// </summary>
        /// <param name="id">The rectangle.</param>
        public void DrawInvalid(Rectangle id)
        {
        }

        /// <summary>
        /// Draws the battery status.
        /// </summary>
        /// <param name="percent">The percentage of the level.</param>
        public void DrawBatteryStatus(int percent)
        {
        }

        /// <summary>
        /// Draws the pocket CASSY.
        /// </summary>
        /// <param name="isUsb">If set to <c>true</c> usb.</param>
        /// <param name="isValid">If set to <c>true</c> valid.</param>
        public void DrawPocketCASSY(bool isUsb, bool isValid)
        {
        }

        /// <summary>
        /// Draws the power socke led.
        /// </summary>
        /// <param name="led">If set to <c>true</c> led.</param>
        public void DrawPowerSocketLed(bool led)
        {
        }

        /// <summary>
        /// Draws the micro CASSY.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="isValid">If set to <c>true</c> valid.</param>
        public void DrawMicroCASSY(Color color, bool isValid)
        {
        }

        /// <summary>
        /// Draw the mobile CASSY graph.
        /// </summary>
        /// <param name="isValid">If set to true valid, otherways false.</param>
        public void DrawMobileCASSY2(bool isValid)
        {
        }

        /// <summary>
        /// Draws the unknown device.
        /// </summary>
        /// <param name="isBluetooth">If set to <c>true</c> bluetooth.</param>
        public void DrawUnknownDevice(bool isBluetooth)
        {
        }

        /// <summary>
        /// Draws the Jwm/Umi display.
        /// </summary>
        /// <param name="fourButtons">If set to <c>true</c> 4 buttons.</param>
        public void DrawJwmUmiDisplay(bool fourButtons)
        {
        }

        /// <summary>
        /// Draws the power analyser.
        /// </summary>
        /// <param name="plus">If set to <c>true</c> plus.</param>
        public void DrawPowerAnalyser(bool plus)
        {
        }

        /// <summary>
        /// Draws the X-Ray.
        /// </summary>
        public void DrawXRay()
        {
        }
        #endregion
    }
}
