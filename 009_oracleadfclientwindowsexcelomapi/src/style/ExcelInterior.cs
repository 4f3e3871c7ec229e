/*
 * Copies a native cell interior, meaning its fill pattern together with either its colours or its
 * gradient, into XML-serializable objects, and writes it back onto a native interior later.
 * Pattern decides everything. For the linear and rectangular gradient patterns only the matching
 * gradient object is captured, and Color and PatternColor stay null; any other pattern captures
 * the two colours and leaves both gradients null. Apply follows the same three-way split, always
 * writing Pattern first and then either the gradient or the two colours. The nested gradient
 * classes share ExcelGradient, which keeps at most two colour stops, each an ExcelColorStop
 * holding a position and a colour.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Excel;

using Interior = Microsoft.Office.Interop.Excel.Interior;

namespace oracle.adf.client.windows.excel.om.api.style
{
    /// <summary>
    /// <para>
    /// ExcelInterior is the xml serializable equivalent of the native Interior object.
    /// The background color of the cell can be controlled using ExcelInterior object.
    /// </para>
    /// </summary>
    [Serializable]
    public sealed class ExcelInterior
    {
        #region Private constructors

        /// <summary>
        /// <para>
        /// Helper constructor used by xml deserialization engine, to construct an instance of 
        /// ExcelInterior from its serialized form.
        /// </para>
        /// </summary>
        private ExcelInterior()
        {
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// <para>
        /// Public constructor which can be used to construct serializable counterpart of native Interior object.
        /// </para>
        /// </summary>
        /// <param name="interior">
        /// An instance of native interior object which is converted into its serializable counterpart. The values of the 
        /// native interior object are copied to the serializable version rather than copying the object reference to
        /// the same object.
        /// </param>
        public ExcelInterior(Interior interior)
        {
            // copy the pattern of interior, for cell.
            Pattern = (XlPattern)interior.Pattern;

            // Example: a cell filled with a two-colour linear gradient reports
            // xlPatternLinearGradient, so only this branch runs, and neither the fill colour nor
            // the pattern colour is read.
            if (Pattern == XlPattern.xlPatternLinearGradient)
            {
                // The native Gradient property is untyped; the pattern has already shown that it
                // is a linear gradient, so it is cast to that type before its degree and stops are
                // copied.
                LinearGradient = new ExcelLinearGradient((Microsoft.Office.Interop.Excel.LinearGradient)interior.Gradient);
            }
            else if (Pattern == XlPattern.xlPatternRectangularGradient)
            {
                // Same as the linear case, but for the rectangular gradient pattern, which copies
                // the inner rectangle edges and the stops.
                RectangularGradient = new ExcelRectangularGradient((Microsoft.Office.Interop.Excel.RectangularGradient)interior.Gradient);
            }
            else
            {
                // get the color index of this interior.
                Color = new ExcelColor(interior.Color, interior.ColorIndex);

                // get the pattern color index.
                PatternColor = new ExcelColor(interior.PatternColor, interior.PatternColorIndex);
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// <para>
        /// RectangularGradient, returns the reference to an excel artifact which defines a 
        /// rectangular gradient. This property behaves(reads/write) only if 
        /// the property is Pattern set to 'xlPatternRectangularGradient'.
        /// </para>
        /// </summary>
        public ExcelRectangularGradient RectangularGradient = null;

        /// <summary>
        /// <para>
        /// LinearGradient, returns the reference to an excel artifact which defines a 
        /// linear gradient. This property behaves(reads/write) only if 
        /// the property is Pattern set to 'xlPatternLinearGradient'.
        /// </para>
        /// </summary>
        public ExcelLinearGradient LinearGradient = null;

        /// <summary>
        /// <para>
        /// PatternColor, the exact color (as defined in the color table) of the layer 
        /// on top of the area. For example, if Pattern is set to xlCrissCross, then 
        /// PatternColor specifies the color of the diagonal lines. PatternColor can be 
        /// set using Visual Basic's RGB function. Unlike Color, which uses the enumerated 
        /// values listed on the Partial Microsoft Excel object library listing, the 
        /// ColorIndex property uses an index to all 56 current colors.  
        /// </para>
        /// 
        /// <para>
        /// On serialization, the serialized form will have a nested element named 'patternColor'. The
        /// serialization of the patternColor element will depend upon the colorIndex property of ExcelColor instance.
        /// If the colorIndex is one of the 56 current available colors, the serialized form of the patternColor 
        /// element will be an Hexadecimal RGB number value specifying the color.
        /// </para>
        /// </summary>
        public ExcelColor PatternColor = null;

        /// <summary>
        /// <para>
        /// Color, the exact color (as defined in the color table) of the object. Color can be set using 
        /// Visual Basic's RGB function. Unlike Color, which uses the enumerated values listed on the Partial 
        /// Microsoft Excel object library listing, the ColorIndex property uses an index to (a) all 56 current 
        /// colors and (b) three special values: -4105, -4142, and -4105, constants code for automatic, 
        /// transparency, and none, respectively. 
        /// </para>
        /// 
        /// <para>
        /// On serialization, the serializable form will have a nested element named 'color'. The serialization 
        /// of the color element will depend upon the colorIndex property of ExcelColor instance. If colorIndex value
        /// is not provided or is same as one of the special value mentioned above, the color element will be
        /// simpleTypeElement with its value being 'auto','clear','none' respectively.
        /// </para>
        /// <para>
        /// If the colorIndex property of the ExcelColor object is one of the 56 current available colors, the 
        /// serialized form of the color element will be an Hexadecimal RGB number value specifying the color.
        /// </para>
        /// </summary>
        public ExcelColor Color = null;

        /// <summary>
        /// <para>
        /// Pattern returns a enum value which represent the various patterns available in excel.
        /// </para>
        /// </summary>
        public XlPattern Pattern = XlPattern.xlPatternAutomatic;

        #endregion

        #region Internal Methods

        /// <summary>
        /// <para>
        /// Helper method that is used internally to apply the 
        /// properties of the Interior object into the specified 
        /// Interior object.
        /// </para>
        /// </summary>
        /// <param name="interior">
        /// An instance of Microsoft.Office.Interop.Excel.Interior, in which 
        /// the attributes of this ExcelInterior will be applied.
        /// </param>
        internal void Apply(Microsoft.Office.Interop.Excel.Interior interior)
        {
            // Apply branches on Pattern in the same way as the constructor, so a deserialized
            // object whose Pattern is a gradient kind needs the matching gradient field filled in
            // for the call below.
            if (Pattern == XlPattern.xlPatternLinearGradient)
            {
                // Pattern is written before Gradient is read, so the native interior is switched
                // to a linear gradient fill before its gradient object is fetched and cast.
                interior.Pattern = Pattern;

                // ExcelLinearGradient.Apply then writes the degree and replaces the native colour
                // stops.
                LinearGradient.Apply((Microsoft.Office.Interop.Excel.LinearGradient)interior.Gradient);
            }
            else if (Pattern == XlPattern.xlPatternRectangularGradient)
            {
                // Same order as the linear case: switch the pattern first, then fetch the native
                // gradient as a rectangular one.
                interior.Pattern = Pattern;

                // The four inner rectangle edges are written, followed by the colour stops.
                RectangularGradient.Apply((Microsoft.Office.Interop.Excel.RectangularGradient)interior.Gradient);
            }
            else
            {
                // Any non-gradient pattern is written first, including xlPatternAutomatic, the
                // default a document without a Pattern element deserializes to. The pattern colour
                // and then the fill colour follow, each falling back to ExcelColor.None when null
                // (for example, when the XML has no PatternColor or Color element). Each colour
                // object receives the Interior type and its property name.
                interior.Pattern = Pattern;

                (PatternColor ?? ExcelColor.None).Apply(typeof(Interior), interior, "PatternColor");

                (Color ?? ExcelColor.None).Apply(typeof(Interior), interior, "Color");
            }
        }

        #endregion

        #region Excel gradients

        /// <summary>
        /// <para>
        /// Base class which implements the definition of an excel gradient.
        /// </para> 
        /// </summary>
        [Serializable]
        public class ExcelGradient
        {
            #region Data

            /// <summary>
            /// <para>Position of colorstop1 and corresponding color.</para>
            /// </summary>
            public ExcelColorStop ColorStop1;

            /// <summary>
            /// <para>Position of colorstop2 and corresponding color.</para>
            /// </summary>
            public ExcelColorStop ColorStop2;

            #endregion

            #region Protected constructors

            /// <summary>
            /// <para>Initialize a new instance of Excel gradient definition.</para>
            /// </summary>
            protected ExcelGradient()
            {
            }

            #endregion

            #region Protected methods

            /// <summary>
            /// <para>
            /// Read the configured color stops defining the gradient from native excel
            /// entity and store it in a serializable form.
            /// </para>
            /// </summary>
            /// <param name="colorStops">
            /// An instance of excel artifact which encloses all information about
            /// the color stops defining the gradient.
            /// </param>
            protected void ReadColors(ColorStops colorStops)
            {
                // Count is read once; the native collection is indexed from 1, as Office
                // collections are, so indexes 1 and 2 are the first two stops.
                int count = colorStops.Count;

                // Example: Count 0 leaves both stops null, Count 1 fills only ColorStop1, and
                // Count 3 fills both while the third stop is not captured at all.
                if (count >= 1)
                {
                    // we are doing this because any gradient can have a maximum of two colorstops.
                    // reading all the available colorstops will result in an error during applying of the styles.
                    ColorStop1 = new ExcelColorStop(colorStops[1]);
                }

                // The second check is separate from the first, so a one-stop gradient still gets
                // ColorStop1 and leaves ColorStop2 null.
                if (count >= 2)
                {
                    // we are doing this because any gradient can have a maximum of two colorstops.
                    // reading all the available colorstops will result in an error during applying of the styles.
                    ColorStop2 = new ExcelColorStop(colorStops[2]);
                }
            }

            /// <summary>
            /// <para>
            /// Apply the gradient stop definition stored in a serializable form to
            /// an gradient.
            /// </para>
            /// </summary>
            /// <param name="colorStops">
            /// The color stops of the gradient to which the gradient stops needs to be applied.
            /// </param>
            internal void Apply(ColorStops colorStops)
            {
                // Clear empties the native collection first, so the stops added below replace the
                // existing ones instead of being appended after them; a target gradient that had
                // three stops ends with only the one or two held here.
                colorStops.Clear();

                // Null stops, as left after capturing a gradient with fewer than two stops, are
                // skipped, so the native gradient receives zero, one or two stops.
                if (ColorStop1 != null)
                {
                    // Each stop adds itself at its own position, and ColorStop1 is added before
                    // ColorStop2, the same order in which ReadColors captured them.
                    ColorStop1.Apply(colorStops);
                }

                if (ColorStop2 != null)
                {
                    // Any stop that fails to add or colour raises out of this loop-free sequence
                    // after the collection has already been cleared.
                    ColorStop2.Apply(colorStops);
                }
            }

            #endregion
        }

        /// <summary>
        /// <para>Implements a serializable excel linear gradient.</para>
        /// </summary>
        [Serializable]
        public sealed class ExcelLinearGradient : ExcelGradient
        {
            #region Data

            /// <summary>
            /// <para>Degree of rotation of the gradient.</para>
            /// </summary>
            public double Degree;

            #endregion

            #region Private constructors

            /// <summary>
            /// <para>Initialize an instance of ExcelLinearGradient with
            /// no values.</para>
            /// </summary>
            private ExcelLinearGradient()
            {
            }

            #endregion

            #region Internal Constructors

            /// <summary>
            /// <para>Initialize an instance of ExcelLinearGradient with
            /// the specified excel artifact.</para>
            /// </summary>
            /// <param name="linearGradient">
            /// An instance of excel artifact which defines a linear gradient.
            /// </param>
            internal ExcelLinearGradient(LinearGradient linearGradient)
            {
                // Degree is copied before the stops, and the stops are read by the shared
                // ReadColors in the base class.
                Degree = linearGradient.Degree;
                // ReadColors fills ColorStop1 and ColorStop2 from the native collection, so a
                // linear gradient keeps at most two stops.
                ReadColors(linearGradient.ColorStops);
            }

            #endregion

            #region Internal methods

            /// <summary>
            /// <para>
            /// Apply the linear gradient stored in a serializable form to
            /// excel artifact.
            /// </para>
            /// </summary>
            /// <param name="linearGradient">
            /// An instance of excel artifact to which the serilaizable form of the
            /// linear gradient needs to be applied.
            /// </param>
            internal void Apply(LinearGradient linearGradient)
            {
                // Degree is written first; the base Apply then clears the native stops and adds
                // the saved ones.
                linearGradient.Degree = Degree;
                // base.Apply is named explicitly because this class's own Apply takes a
                // LinearGradient, while the base method takes the ColorStops collection.
                base.Apply(linearGradient.ColorStops);
            }

            #endregion
        }

        /// <summary>
        /// <para>
        /// Implements a serializable form of rectangular gradient.
        /// </para>
        /// </summary>
        [Serializable]
        public sealed class ExcelRectangularGradient : ExcelGradient
        {
            #region Data

            /// <summary>
            /// <para>
            /// Percentage distance of bottom edge of inner rectangle from the bottom
            /// edge of the surface to which the Gradient is to be applied.
            /// </para>
            /// </summary>
            public double Bottom;

            /// <summary>
            /// <para>
            /// Percentage distance of top edge of inner rectangle from the top
            /// edge of the surface to which the Gradient is to be applied.
            /// </para>
            /// </summary>
            public double Top;

            /// <summary>
            /// <para>
            /// Percentage distance of left edge of inner rectangle from the left
            /// edge of the surface to which the Gradient is to be applied.
            /// </para>
            /// </summary>
            public double Left;

            /// <summary>
            /// <para>
            /// Percentage distance of right edge of inner rectangle from the right
            /// edge of the surface to which the Gradient is to be applied.
            /// </para>
            /// </summary>
            public double Right;

            #endregion

            #region Private constructors

            /// <summary>
            /// <para>Initialize an instance of rectangular gradient with default 
            /// values.</para>
            /// </summary>
            private ExcelRectangularGradient()
            {
            }

            #endregion

            #region Internal constructors

            /// <summary>
            /// <para>Initialize an instance of rectangular gradient with the 
            /// native artifact.</para>
            /// </summary>
            /// <param name="rectGradient">
            /// An instance of excel artifact from which the rectangular gradient is read.
            /// </param>
            internal ExcelRectangularGradient(RectangularGradient rectGradient)
            {
                // The four inner rectangle edges are copied field by field, with RectangleBottom
                // going to Bottom and so on, without any conversion.
                Bottom = rectGradient.RectangleBottom;
                Top = rectGradient.RectangleTop;
                Left = rectGradient.RectangleLeft;
                Right = rectGradient.RectangleRight;
                // Colour stops come last, through the same ReadColors used by the linear gradient.
                ReadColors(rectGradient.ColorStops);
            }

            #endregion

            #region Internal methods

            /// <summary>
            /// <para>
            /// Apply the rectangular gradient stored in a serializable form to
            /// excel artifact.
            /// </para>
            /// </summary>
            /// <param name="rectGradient">
            /// An instance of excel artifact to which the serilaizable form of the
            /// rectangular gradient needs to be applied.
            /// </param>
            internal void Apply(RectangularGradient rectGradient)
            {
                // The edges are written back through the same property pairs the constructor read.
                rectGradient.RectangleBottom = Bottom;
                rectGradient.RectangleTop = Top;
                rectGradient.RectangleLeft = Left;
                rectGradient.RectangleRight = Right;
                // The base Apply then clears and replaces the colour stops, as it does for the
                // linear gradient.
                base.Apply(rectGradient.ColorStops);
            }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// <para>
    /// Implements a serializable form of gradient stop. That is each gradient
    /// can have exactly two gradient stops defining the start and end color for
    /// the gradient along with their specified position.
    /// </para>
    /// </summary>
    [Serializable]
    public sealed class ExcelColorStop
    {
        #region Data

        /// <summary>
        /// <para>Position of the colour stop in a gradient.</para>
        /// </summary>
        public double Position;

        /// <summary>
        /// <para>The colour of the gradient stop.</para>
        /// </summary>
        public ExcelColor Color;

        #endregion

        #region Private constructors

        /// <summary>
        /// <para>Initialize an instance of ExcelColorStop with default values.</para>
        /// </summary>
        private ExcelColorStop()
        {
        }

        #endregion

        #region Internal constructors

        /// <summary>
        /// <para>
        /// Initialize an instance of ExcelColorStop with the
        /// corresponding native artifact.
        /// </para>
        /// </summary>
        /// <param name="colorStop">
        /// An instance of native artifact.
        /// </param>
        internal ExcelColorStop(ColorStop colorStop)
        {
            // Only the stop's colour value is passed to ExcelColor, with no colour index, unlike
            // the font and interior colours, which pass both.
            Color = new ExcelColor(colorStop.Color);
            // Position is kept as the native double so that Apply can recreate the stop at the
            // same place in the gradient.
            Position = colorStop.Position;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// <para>
        /// Apply the gradient stop defintion stored into a serializable 
        /// instance. The current gradient is updated with the position and
        /// color of gradient stop.
        /// </para>
        /// </summary>
        /// <param name="colorStops">
        /// An instance of excel native object to which the serialized form of the
        /// gradient stop is to be applied.
        /// </param>
        internal void Apply(ColorStops colorStops)
        {
            // add a new colorstop.
            ColorStop colorStop = colorStops.Add(Position);

            // apply the colour to the new colorstop.
            colorStop.Color = Color.ColorValues.ExcelColorValue;
        }

        #endregion
    }
}
