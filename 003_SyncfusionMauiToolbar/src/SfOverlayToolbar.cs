using Syncfusion.Maui.Core;
using Syncfusion.Maui.Graphics.Internals;

namespace Syncfusion.Maui.Toolbar
{
	/// <summary>
	/// Represents a toolbar that hovers over the content, typically displayed at the top or bottom of the app's content area.
	/// The toolbar must be explicitly set to visible by the end user to be shown.
	///
	/// <para>
	/// The Toolbar allows you to add child views, including buttons, labels, separators, and templates, in a horizontal or vertical layout.
	/// It features a customizable chevron button that provides access to additional toolbar items, which are displayed in a more items container
	/// when the chevron button is tapped. Additionally, the toolbar includes a back icon button to navigate to the previous state or view.
	/// </para>
	///
	/// <para>
	/// ### Examples
	///
	/// <code language="xaml">
	/// <![CDATA[
	/// <toolbar:SfOverlayToolbar x:Name="OverlayToolbar"
	///                           Loaded="OnOverlayToolbarLoaded"
	///                           HorizontalOptions="Center"
	///                           VerticalOptions="End"
	///                           WidthRequest="390"
	///                           HeightRequest="56" />
	/// ]]>
	/// </code>
	///
	/// <code language="csharp">
	/// var overlayToolbar = new SfOverlayToolbar();
	/// overlayToolbar.HorizontalOptions = LayoutOptions.Center;
	/// overlayToolbar.VerticalOptions = LayoutOptions.End;
	/// overlayToolbar.WidthRequest = 390;
	/// overlayToolbar.HeightRequest = 56;
	/// 
	/// var backButton = new SfIconButton
	/// {
	///     Icon = SfIcon.ArrowLeft
	/// };
	/// backButton.Clicked += OnBackButtonClicked;
	/// overlayToolbar.BackIcon = backButton;
	/// </code>
	/// </para>
	/// </summary>
	public class SfOverlayToolbar : SfToolbar
	{
		#region Fields

		/// <summary>
		/// Height of the divider along the toolbar's cross axis, centred within the toolbar.
		/// </summary>
		private const int SeparatorSize = 28;
		#endregion

		#region Ctor

        /// <summary>
		/// Initializes a new instance of the <see cref="SfOverlayToolbar"/> class.
		/// </summary>
		public SfOverlayToolbar()
		{
            // Drawn below content so the divider sits behind the back button and items.
            this.DrawingOrder =  DrawingOrder.BelowContent;
			this.SetDynamicResource(BackIconColorProperty, "SfToolbarBackIconColor");
		}
		#endregion

		#region Bindable Properties

		/// <summary>
		/// Identifies the <see cref="BackIconColor"/> bindable property.
		/// </summary>
		/// <value>
		/// A <see cref="Color"/> representing the color of the back icon. The default value is #49454F.
		/// </value>
		public static readonly BindableProperty BackIconColorProperty =
			BindableProperty.Create(nameof(BackIconColor), typeof(Color), typeof(SfOverlayToolbar), null, BindingMode.TwoWay, propertyChanged: OnBackIconColorChanged, defaultValueCreator: b => Color.FromArgb("#49454F"));

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the color of the back icon in an overlay toolbar.
		/// </summary>
		/// <remarks>This property is applicable only for the back icon button in the overlay toolbar.</remarks>
		public Color BackIconColor
		{
			get => (Color)this.GetValue(BackIconColorProperty);
			set => this.SetValue(BackIconColorProperty, value);
		}
		#endregion

		#region Override Methods

		/// <inheritdoc/>
        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
		{
			canvas.SaveState();

			// With no back icon, no divider is drawn.
			if (this.BackIcon == null)
			{
				canvas.RestoreState();
				return;
			}

			bool isHorizontal = this.Orientation == ToolbarOrientation.Horizontal;
			// Centres the divider: a 56-high horizontal toolbar gives (56 - 28) / 2 = 14 padding
			// on each side. Smaller toolbars clamp the padding to 0, so the divider fills the full
			// height.
			float separatorPadding = ((isHorizontal
				? dirtyRect.Height
				: dirtyRect.Width) - SeparatorSize) / 2;
			separatorPadding = separatorPadding < 0 ? 0 : separatorPadding;
			canvas.FillColor = this.ButtonSeparatorColor;
			if (isHorizontal)
			{
				// The divider sits 56 past the start edge, just beyond the 40-wide back button,
				// and is 1 thick.
				canvas.FillRectangle(dirtyRect.X + 56, dirtyRect.Y + separatorPadding, 1, dirtyRect.Height - (2 * separatorPadding));
			}
			else
			{
				canvas.FillRectangle(dirtyRect.X + separatorPadding, dirtyRect.Y + 56, dirtyRect.Width - (2 * separatorPadding), 1);
			}

			canvas.RestoreState();
		}

		/// <inheritdoc />
		protected override void OnHandlerChanged()
		{
			base.OnHandlerChanged();
			// The back icon is created once a handler exists; later calls keep the existing or
			// user-set icon.
			this.CreateBackIcon();
		}
		#endregion

		#region Private Methods

		private static void OnBackIconColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is not SfOverlayToolbar overlayToolbar)
			{
				return;
			}

			// Only an SfIconButton back icon is recoloured; a custom view of another type is left
			// unchanged.
			if (overlayToolbar.BackIcon is SfIconButton iconButton && newValue is Color iconColor)
			{
				iconButton.UpdateIconColor(iconColor);
			}
		}

		private void CreateBackIcon()
		{
			if (this.BackIcon != null)
			{
				return;
			}

            Color iconColor = this.BackIconColor;

			ITextElement fontIconStyle = new TextStyle() { TextColor = iconColor, FontSize = 24 };

			// The arrow follows the orientation at creation time and is not updated if the
			// orientation changes later.
			SfIcon icon = this.Orientation == ToolbarOrientation.Horizontal ? SfIcon.ArrowLeft : SfIcon.ArrowDown;

			// The semantics click runs the same hide action as a tap, so accessibility activation
			// also hides the toolbar.
			var semantics = new SemanticsNode()
			{
				Id = 0,
				Text = "Backward",
				IsTouchEnabled = true,
                OnClick = backwardButtonNode => this.OnBackIconTapped()
			};

			var backButtonContent = new SfIconView(icon, fontIconStyle, string.Empty, iconColor, iconColor, false, false, null, false, semantics);
			backButtonContent.SelectionCornerRadius = 24;

			this.BackIcon = new ToolbarIconButton(backButtonContent, "OverlayButton", this, true, true, true)
			{
				WidthRequest = 40,
				HeightRequest = 40
			};
		}

		private void OnBackIconTapped()
		{
			// Hiding is the only action; the toolbar stays hidden until its visibility is set to
			// true again.
			this.IsVisible = false;
		}
		#endregion
	}
}
