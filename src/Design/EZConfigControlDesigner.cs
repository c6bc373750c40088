/*
 * Designer for the EZConfig control that strips text, font, color, background, accessibility,
 * right-to-left and data-binding properties from the property window, and paints no design-time
 * adornments.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LANLETIX.DataCollection.EZConfig.Design
{
	/// <summary>
	/// Designer for the EZConfigControl.
	/// </summary>
	class EZConfigControlDesigner : System.Windows.Forms.Design.ControlDesigner
	{

		public EZConfigControlDesigner()
		{
		}

		/// <summary>
		/// PostFilterProperties override: prunes the unwanted properties from
		/// the property window.
		/// </summary>
		protected override void PostFilterProperties(IDictionary Properties)
		{
			// IDictionary.Remove ignores keys that are absent, so each removal is harmless when a
			// property is not offered.
			Properties.Remove("Text");
			Properties.Remove("AccessibleDescription");
			Properties.Remove("AccessibleName");
			Properties.Remove("AccessibleRole");
			Properties.Remove("Font");
			Properties.Remove("ForeColor");
			Properties.Remove("RightToLeft");
			Properties.Remove("DataBindings");
			Properties.Remove("BackColor");
			Properties.Remove("BackgroundImage");
			Properties.Remove("DynamicProperties");
		}

		/// <summary>
		/// The body is empty and the base is not called, so no design-time adornments are painted.
		/// </summary>
		protected override void OnPaintAdornments(PaintEventArgs pe)
		{
		}
	}
}
