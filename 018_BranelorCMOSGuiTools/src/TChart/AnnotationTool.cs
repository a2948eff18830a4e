using System.Collections.Generic;
using Steema.TeeChart.Tools;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Text boxes in the corners of the plot of a <see cref="FastLine"/>, e.g. the name of the channel shown.
    /// </summary>
    public class AnnotationTool
    {
        /// <summary>
        /// Corner of the plot a text box is in.
        /// </summary>
        public enum enAnnotationPosition
        {
            /// <summary>Upper left corner.</summary>
            UpperLeft = AnnotationPositions.LeftTop,
            /// <summary>Lower left corner.</summary>
            LowerLeft = AnnotationPositions.LeftBottom,
            /// <summary>Upper right corner.</summary>
            UpperRight = AnnotationPositions.RightTop,
            /// <summary>Lower right corner.</summary>
            LowerRight = AnnotationPositions.RightBottom
        }

        private readonly FastLine owner;
        private readonly List<Annotation> annotations = new List<Annotation>();

        internal AnnotationTool(FastLine owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adds a text box about a trace.
        /// </summary>
        /// <param name="traceID">The trace the text is about.</param>
        /// <param name="text">The text.</param>
        /// <param name="position">The corner.</param>
        public void AddAnnotation(int traceID, string text, enAnnotationPosition position = enAnnotationPosition.UpperLeft)
        {
            var annotation = new Annotation { Text = text, Position = (AnnotationPositions)position };
            if (owner.Settings.SettingsTrace.TryGetValue(traceID, out SettingsTraceItem item))
            {
                annotation.TextColor = item.Color;
            }
            owner.Chart.Tools.Add(annotation);
            annotations.Add(annotation);
        }

        /// <summary>
        /// Removes all text boxes.
        /// </summary>
        public void RemoveAnnotations()
        {
            foreach (Annotation annotation in annotations)
            {
                owner.Chart.Tools.Remove(annotation);
            }
            annotations.Clear();
        }
    }
}
