/*
 * Builds the visual tree of a support-request form cell in code: one grid column of caption, input
 * and error rows for name, phone, e-mail, serial number, model and problem statement, then a send
 * button. Captions and button text bind to Translator.Instance by key, and entries bind to
 * property names on the cell's binding context. Small static helpers build the repeated controls,
 * read application resources and pick values for each platform.
 */
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.ViewModels;

namespace Obrefen.Support.ConnectApp.Views.Cells
{
    public partial class UserInfoViewCell : ViewCell, ILiveAgentStatusListener
    {
        /// <summary>
        /// These fields stay null until InitializeComponent has run.
        /// </summary>
        Grid UserViewCell;
        Label UserNameLbl;
        Entry UserName;
        Label UserNameError;
        Label PhoneNumberLbl;
        Entry PhoneNumber;
        Label PhoneNumberError;
        Label EmailLbl;
        Entry EmailId;
        Label EmailError;
        Label SerialNumLbl;
        Entry ProductSerialNo;
        Label ProductSerialNoError;
        Label ModelLbl;
        Label ModelNo;
        Label ModelNoError;
        Label ProbStmtLbl;
        Entry ProblemStatement;
        Label ProblemStatementErr;
        StackLayout stackSendButton;
        Button SubmitButton;
        Label BottomSpacer;

        /// <summary>
        /// Assigns View only as its last step, so the cell has no content until the whole grid is
        /// built.
        /// </summary>
        void InitializeComponent()
        {
            UserViewCell = new Grid
            {
                FlowDirection = FlowDirection.LeftToRight,
                VerticalOptions = LayoutOptions.Start,
                RotationY = 180,
                RotationX = 180,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0)
            };

            var rowHeights = new[]
            {
                new GridLength(16), GridLength.Auto, GridLength.Auto,
                new GridLength(16), GridLength.Auto, GridLength.Auto,
                new GridLength(16), GridLength.Auto, GridLength.Auto,
                new GridLength(16), new GridLength(40), GridLength.Auto, GridLength.Auto,
                new GridLength(16), GridLength.Auto, GridLength.Auto,
                new GridLength(16), GridLength.Auto, GridLength.Auto,
                new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(2, GridUnitType.Star)
            };
            foreach (var height in rowHeights)
                UserViewCell.RowDefinitions.Add(new RowDefinition { Height = height });
            UserViewCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Name
            UserNameLbl = CreateRequiredLabel("NameLblTxt", 13);
            AddToGrid(UserNameLbl, 0);

            UserName = CreateFormEntry();
            UserName.VerticalOptions = LayoutOptions.CenterAndExpand;
            UserName.SetBinding(Entry.TextProperty, "UserName");
            UserName.TextChanged += Handle_TextChanged;
            UserName.Unfocused += Handle_Unfocused;
            AddToGrid(UserName, 1);

            UserNameError = CreateErrorLabel("Required", false);
            AddToGrid(UserNameError, 2);

            // Phone number
            PhoneNumberLbl = CreateRequiredLabel("PhoneNumLblTxt", 13);
            AddToGrid(PhoneNumberLbl, 3);

            PhoneNumber = CreateFormEntry();
            PhoneNumber.MaxLength = 20;
            PhoneNumber.Keyboard = Keyboard.Telephone;
            AddToGrid(PhoneNumber, 4);

            PhoneNumberError = CreateErrorLabel("Invalid", false);
            AddToGrid(PhoneNumberError, 5);

            // E-mail
            EmailLbl = CreateRequiredLabel("EmailLblTxt", 13);
            AddToGrid(EmailLbl, 6);

            EmailId = CreateFormEntry();
            EmailId.SetBinding(Entry.TextProperty, "EmailId");
            AddToGrid(EmailId, 7);

            EmailError = CreateErrorLabel("Required", false);
            AddToGrid(EmailError, 8);

            // Serial number
            SerialNumLbl = CreateRequiredLabel("SerialNumLblTxt", 13);
            AddToGrid(SerialNumLbl, 9);

            ProductSerialNo = CreateFormEntry();
            ProductSerialNo.SetBinding(Entry.TextProperty, "ProductSerialNo");
            ProductSerialNo.Unfocused += Handle_ProductSrlUnfocused;
            AddToGrid(ProductSerialNo, 10);

            ProductSerialNoError = CreateErrorLabel(null, true);
            ProductSerialNoError.HeightRequest = 48;
            AddToGrid(ProductSerialNoError, 11);

            var infoImage = new Image
            {
                Source = "InfoIcon.png",
                Margin = new Thickness(12, -7, 0, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            var infoImageTap = new TapGestureRecognizer();
            infoImageTap.Tapped += OnTapGestureRecognizerTapped;
            infoImage.GestureRecognizers.Add(infoImageTap);
            AddToGrid(infoImage, 12);

            var findSerialNoLabel = new Label
            {
                Margin = new Thickness(32, -7, 0, 0),
                TextColor = Color.FromRgb(25, 109, 200)
            };
            findSerialNoLabel.SetBinding(Label.TextProperty, new Binding("[FindSerialNumLblTxt]", source: Translator.Instance));
            var findSerialNoTap = new TapGestureRecognizer();
            findSerialNoTap.Tapped += OnTapGestureRecognizerTapped;
            findSerialNoLabel.GestureRecognizers.Add(findSerialNoTap);
            AddToGrid(findSerialNoLabel, 12);

            // Model
            ModelLbl = CreateRequiredLabel("ModelNumLblTxt", 14);
            AddToGrid(ModelLbl, 13);

            var modelFrame = new Frame
            {
                HasShadow = false,
                HeightRequest = 30,
                Padding = PlatformValue(new Thickness(5, 0, 0, 0), new Thickness(15, 0, 0, 0)),
                BackgroundColor = PlatformValue(Resource<Color>("WhiteColor"), Resource<Color>("LightGrey"))
            };
            var modelFrameTap = new TapGestureRecognizer();
            modelFrameTap.Tapped += OnFrameTapGestureRecognizerTapped;
            modelFrame.GestureRecognizers.Add(modelFrameTap);

            var modelStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ModelNo = new Label
            {
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.NoWrap
            };
            ModelNo.SetBinding(Label.TextProperty, "ModelNoValue");
            modelStack.Children.Add(ModelNo);
            modelStack.Children.Add(new BoxView
            {
                BackgroundColor = Resource<Color>("DarkGrey"),
                HeightRequest = PlatformValue(0d, 1d)
            });
            modelFrame.Content = modelStack;
            AddToGrid(modelFrame, 14);

            ModelNoError = CreateErrorLabel("Required", false);
            ModelNoError.HeightRequest = 15;
            AddToGrid(ModelNoError, 15);

            // Problem statement
            ProbStmtLbl = CreateRequiredLabel("ProbStatementLblTxt", 14);
            AddToGrid(ProbStmtLbl, 16);

            ProblemStatement = CreateFormEntry();
            ProblemStatement.SetBinding(Entry.TextProperty, "ProblemStatement");
            AddToGrid(ProblemStatement, 17);

            ProblemStatementErr = CreateErrorLabel("Required", false);
            AddToGrid(ProblemStatementErr, 18);

            // Send button
            stackSendButton = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 30, 0, 0),
                Padding = Device.Idiom == TargetIdiom.Tablet ? new Thickness(80, 20, 80, 0) : new Thickness(15, 0, 15, 0)
            };
            Grid.SetRow(stackSendButton, 19);
            Grid.SetRowSpan(stackSendButton, 2);

            SubmitButton = new Button
            {
                BackgroundColor = Color.FromRgb(39, 128, 14),
                TextColor = Color.White
            };
            SubmitButton.SetBinding(Button.TextProperty, new Binding("[SendBtnTxt]", source: Translator.Instance));
            SubmitButton.SetBinding(Button.CommandProperty, "OnSendUserFormCommand");
            SubmitButton.Clicked += OnSendClicked;
            Grid.SetColumn(SubmitButton, 0);
            stackSendButton.Children.Add(SubmitButton);
            UserViewCell.Children.Add(stackSendButton);

            var spacerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 30, 0, 0)
            };
            Grid.SetRow(spacerStack, 20);
            BottomSpacer = new Label
            {
                IsVisible = false,
                LineHeight = 40
            };
            spacerStack.Children.Add(BottomSpacer);
            UserViewCell.Children.Add(spacerStack);

            View = UserViewCell;
        }

        /// <summary>
        /// Every form view sits in the single column; row indexes must match the rowHeights table,
        /// where row 10 is fixed at 40 for the serial entry.
        /// </summary>
        void AddToGrid(View view, int row)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, 0);
            UserViewCell.Children.Add(view);
        }

        static Label CreateRequiredLabel(string textKey, double fontSize)
        {
            var captionSpan = new Span
            {
                FontSize = fontSize,
                TextColor = Color.Gray
            };
            // The indexer path "[key]" looks up the translation by key.
            captionSpan.SetBinding(Span.TextProperty, new Binding("[" + textKey + "]", source: Translator.Instance));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(captionSpan);
            // A red asterisk follows each caption to mark the field as required.
            formattedText.Spans.Add(new Span { Text = "*", TextColor = Color.Red });

            return new Label
            {
                Margin = new Thickness(15, 0, 0, 0),
                IsVisible = true,
                TextColor = Color.Red,
                FormattedText = formattedText
            };
        }

        static Label CreateErrorLabel(string text, bool isVisible)
        {
            return new Label
            {
                FontSize = 13,
                Margin = Resource<Thickness>("PaddingFormErrorStyle"),
                Text = text,
                IsVisible = isVisible,
                TextColor = Color.Red
            };
        }

        static Entry CreateFormEntry()
        {
            return new Entry { Margin = Resource<Thickness>("PaddingFormEntryStyle") };
        }

        static T Resource<T>(string key)
        {
            // Throws KeyNotFoundException when the key is missing from Application resources, and
            // InvalidCastException when the stored type differs from T; an OnPlatform<T> resource
            // gives its value for this platform.
            var value = Application.Current.Resources[key];
            return value is OnPlatform<T> onPlatform ? (T)onPlatform : (T)value;
        }

        /// <summary>
        /// Any platform other than iOS or Android gets default(T), so padding becomes zero, the
        /// divider height 0 and the frame colour transparent black.
        /// </summary>
        static T PlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    // Device.RuntimePlatform is compared as a string, so UWP and others land here.
                    return default(T);
            }
        }
    }
}
