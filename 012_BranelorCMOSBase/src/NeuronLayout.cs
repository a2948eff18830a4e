/*
 * Draws one neuron onto a Graphics surface by scaling 1-based sensor-frame grid coordinates to
 * bitmap pixels: PaintSoma draws a filled circle over the soma's cell, and PaintAxon draws a
 * smooth curve through the axon points. ViewMode decides which of the two paint methods draw
 * anything. Selected copies either the normal or the selected colours and pen width into private
 * fields that both paint methods use. Inside hit-tests against the rectangle left by the last
 * PaintSoma that drew, so it returns false until a soma has been painted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
  public class NeuronLayout
  {
    /// <summary>
    /// None makes both paint methods draw nothing, Somas and Axons enable only their own method,
    /// and Network enables both.
    /// </summary>
    public enum enViewMode
    {
      None,
      Somas,
      Axons,
      Network
    }

    public enViewMode ViewMode { get; set; }

    public int ID { get; private set; }

    public Tuple<int, int> SomaCenter { get; private set; }

    public List<Tuple<double, double>> Axon { get; private set; }

    public double ConductionVelocity { get; set; }

    public int AxonPenWidth { get; set; } = 1;

    public int AxonPenWidthSelected { get; set; } = 3;

    public Color SomaColor { get; set; } = Color.White;

    public Color SomaColorSelected { get; set; } = Color.Red;

    public Color AxonColor { get; set; } = Color.White;

    public Color AxonColorSelected { get; set; } = Color.Red;

    public Frame SensorFrame { get; private set; }

    private Color somaColor = Color.White;

    private Color somaFillColor = Color.White;

    private Color axonColor = Color.White;

    private int axonPenWidth = 1;

    private Size bitmapSize;

    private Rectangle somaRect = new Rectangle();

    private bool selected = false;

    public bool Selected
    {
      get { return selected; }
      // The public colour and width properties are read only at assignment, so changing SomaColor
      // or AxonPenWidth later has no effect until Selected is assigned again.
      set
      {
        selected = value;

        if (selected == true)
        {
          somaColor = SomaColorSelected;
          somaFillColor = SomaColorSelected;
          axonColor = AxonColorSelected;
          axonPenWidth = AxonPenWidthSelected;
        }
        else
        {
          somaColor = SomaColor;
          somaFillColor = SomaColor;
          axonColor = AxonColor;
          axonPenWidth = AxonPenWidth;
        }
      }
    }

    public NeuronLayout( int id, Tuple<int, int> somaCenter, List<Tuple<double, double>> axon, Frame sensorFrame )
    {
      ID = id;

      // The points are copied into a new list, so later changes to the caller's list do not move
      // this axon.
      Axon = new List<Tuple<double, double>>();

      foreach (var point in axon)
      {
        Axon.Add(new Tuple<double, double>(point.Item1, point.Item2));
      }

      SomaCenter = new Tuple<int, int>(somaCenter.Item1, somaCenter.Item2);

      this.SensorFrame = sensorFrame;

      ViewMode = enViewMode.Network;

      // Assigning Selected runs its setter, which loads the unselected colours and pen width into
      // the drawing fields before any paint call.
      Selected = false;

      ConductionVelocity = 0.0;
    }

    /// <summary>
    /// Uses the soma rectangle from the most recent PaintSoma; before that it is empty and every
    /// point returns false.
    /// </summary>
    public bool Inside( int x, int y )
    {
      return somaRect.Contains(x, y);
    }

    public void PaintSoma( Graphics gr, Size bitmapSize )
    {
      if (ViewMode == enViewMode.Somas || ViewMode == enViewMode.Network)
      {
        this.bitmapSize = bitmapSize;

        // Derive spatial size from bitmap size and sensor frame size
        int spatialXSize = bitmapSize.Width / SensorFrame.Width;
        // Integer division gives whole pixels per cell, e.g. a 640-pixel width over a 64-cell
        // frame gives 10; a bitmap smaller than the frame gives 0 and a zero-sized circle.
        int spatialYSize = bitmapSize.Height / SensorFrame.Height;

        // Derive cicle's size from cell spacing and multiplication factors
        int circleSizeX = (int)(1.000 * spatialXSize);
        int circleSizeY = (int)(1.000 * spatialYSize);

        // Derive cicle's akltive position (top left corner)
        int x = (SomaCenter.Item1 - 1) * spatialXSize + spatialXSize / 2 - circleSizeX / 2;
        int y = (SomaCenter.Item2 - 1) * spatialYSize + spatialYSize / 2 - circleSizeY / 2;

        // Stored so that Inside can hit-test the soma after painting.
        somaRect = new Rectangle()
        {
          X = (SomaCenter.Item1 - 1) * spatialXSize + spatialXSize / 2 - circleSizeX / 2,
          Y = (SomaCenter.Item2 - 1) * spatialYSize + spatialYSize / 2 - circleSizeY / 2,
          Width = circleSizeX,
          Height = circleSizeY
        };

        var pen = new Pen(somaColor);

        gr.DrawEllipse(pen, somaRect);

        pen.Dispose();

        var brush = new SolidBrush(somaFillColor);

        gr.FillEllipse(brush, new Rectangle(x, y, circleSizeX, circleSizeY));

        brush.Dispose();
      }
    }

    public void PaintAxon( Graphics gr, Size bitmapSize )
    {
      if (ViewMode == enViewMode.Axons || ViewMode == enViewMode.Network)
      {
        this.bitmapSize = bitmapSize;

        // Derive spatial size from bitmap size and sensor frame size
        int spatialXSize = bitmapSize.Width / SensorFrame.Width;
        int spatialYSize = bitmapSize.Height / SensorFrame.Height;

        // A curve needs at least two points, so an axon with zero or one point draws nothing.
        if (Axon.Count > 1)
        {
          PointF[] points = new PointF[Axon.Count];

          for (int i = 0; i < Axon.Count; i++)
          {
            PointF point = new PointF();

            // Uses the same cell-centre mapping as the soma but keeps fractions, e.g. Item1 = 2.5
            // with 10 pixels per cell gives 15 + 5 = 20.
            point.X = (float)((Axon[ i ].Item1 - 1.0) * spatialXSize + spatialXSize / 2.0f); // AProgression of distances (Arithmetische Folge)
            point.Y = (float)((Axon[ i ].Item2 - 1.0) * spatialYSize + spatialYSize / 2.0f); // -"-

            points[ i ] = point;
          }

          var pen = new Pen(axonColor, axonPenWidth);

          gr.DrawCurve(pen, points);

          pen.Dispose();
        }
      }
    }
  }
}
