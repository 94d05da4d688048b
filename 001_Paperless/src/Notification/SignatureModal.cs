using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIUtilities;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;

namespace Obberio.Notification
{
    public class SignatureController : Grid
    {
        public event Action Accepted;

        public static class Constants 
        {
            public const int ModalWidth = 850;
            public const int ModalHeight = 550;
            public const int CanvasHeight = 506;
            public const int ClearSignatureButtonXPos = 22;
            public const int ClearSignatureButtonSize = 30;
            public const int HeaderHeight = 44;
            public const int TitleSize = 20;
            public static readonly Color LightGray = Color.FromRgb(0xAF, 0xAF, 0xAF);
            public static readonly Color White = Color.FromRgb(0xF7, 0xFA, 0xFE);
            public static readonly Color ClearSignatureButtonBackgroundColor = White;
        }

        private Label TitleLabel { get; set; }
        public void InitializeVisualElements()
        {
            this.Width = Constants.ModalWidth;
            this.Height = Constants.ModalHeight;

            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Constants.HeaderHeight) });
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            this.Background = Brushes.Black;

            TitleLabel = new Label
            {
                FontSize = Constants.TitleSize,
                Foreground = Brushes.White,
                Content = Properties.Resources.Signature,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            this.AddChild(TitleLabel);

            ConfirmButton.FontSize = 14;
            ConfirmButton.IconOffset = new Thickness(1, 0, 8, 0);
            ConfirmButton.Margin = new Thickness(4);
            ConfirmButton.Padding = new Thickness(25, 0, 25, 0);
            ConfirmButton.HorizontalAlignment = HorizontalAlignment.Right;
            this.AddChild(ConfirmButton.Element);

            SignatureCanvas.DrawingEnded += () => ClearSignatureButton.Visibility = Visibility.Visible;
            SignatureCanvas.Background = new SolidColorBrush(Constants.White);
            SignatureCanvas.Alignment = SignatureCanvas.ContentAlignment.MiddleCenter;
            SignatureCanvas.Width = Constants.ModalWidth;
            SignatureCanvas.Height = Constants.CanvasHeight;
            this.AddChild(SignatureCanvas, 1, 0);

            ClearSignatureButton.HorizontalAlignment = HorizontalAlignment.Left;
            ClearSignatureButton.VerticalAlignment = VerticalAlignment.Center;
            ClearSignatureButton.Margin = new Thickness(Constants.ClearSignatureButtonXPos, 0, 0, 0);
            this.AddChild(ClearSignatureButton.Element, 1, 0);
        }

        public SignatureController()
        {
            SignatureCanvas = new SignatureCanvas(true);
            SignatureCanvas.DrawingEnded += () => ClearSignatureButton.View.Hidden = false;

            ConfirmButton = new BasicButton();
            ConfirmButton.Caption = Properties.Resources.Accept;
            ConfirmButton.Tapped += (b) => HandleAcceptedTapped();

            ClearSignatureButton = new BasicButton();

            ClearSignatureButton.IconSize = Constants.ClearSignatureButtonSize;
            ClearSignatureButton.BackgroundColor = Constants.ClearSignatureButtonBackgroundColor;
            ClearSignatureButton.ForegroundColor = Constants.LightGray;
            ClearSignatureButton.View.Hidden = true;
            ClearSignatureButton.Tapped += (b) =>
            {
                SignatureCanvas.ClearLines();
                ClearSignatureButton.View.Hidden = true;
            };

            ConfirmButton.Icon = Fa.Solid.Check;
            ClearSignatureButton.Icon = Fa.Regular.Circlexmark;
            InitializeVisualElements();
        }

        private BasicButton ConfirmButton { get; set; }
        private BasicButton ClearSignatureButton { get; set; }
        private SignatureCanvas SignatureCanvas { get; set; }

        protected virtual void HandleAcceptedTapped()
        {
            ConfirmButton.ShowActivity();
            Accepted?.Invoke();
            ConfirmButton.HideActivity();
        }

        public bool GetCroppedLinesAndSize(out List<List<PointF>> lines, out SizeF size) =>
            SignatureCanvas.GetCroppedLinesAndSize(out lines, out size);

        public void SetLinesAndSize(List<List<PointF>> lines, SizeF size)
        {
            SignatureCanvas.SetLinesAndSize(lines, size);
            ClearSignatureButton.View.Hidden = lines.Count == 0;
        }
    }
}
