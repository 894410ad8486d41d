/*
 * Builds the tag picker list: one heading per available attribute, followed by a checkbox for each
 * of its values. Two dictionaries map checkboxes to values and values to checkboxes, and
 * RefreshItems rebuilds both along with the views. Checking a box unchecks the other values of the
 * same attribute, so at most one value per attribute stays checked. The SelectedAttributeValuIds
 * getter reads the current check states, and the setter checks the boxes whose ids match.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Attribute = Briveren.Client.Data.Model.Attribute;

namespace Briveren.Client.Droid.UserControls
{
	internal class TagsSelectorDialogContentControl : LinearLayout
	{
		#region Private members

		private int[] selectedAttributeValuIds;
		private readonly object locker = new object();
		/// <summary>
		/// The two maps are kept in step by RefreshItems; Add throws if an equal AttributeValue
		/// appears twice.
		/// </summary>
		private readonly Dictionary<CheckBox, AttributeValue> dictControlAttributeValue = new Dictionary<CheckBox, AttributeValue>();
		private readonly Dictionary<AttributeValue, CheckBox> dictAttributeValueControl = new Dictionary<AttributeValue, CheckBox>();

		#endregion

		#region Constructors

		public TagsSelectorDialogContentControl(Context context, IAttributeSet attributes)
			: base(context, attributes)
		{
			var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			layoutInflater.Inflate(Resource.Layout.TagsSelectorDialogContent, this);

			RefreshItems();
		}

		#endregion

		#region Public methods

		public void RefreshItems()
		{
			dictControlAttributeValue.Clear();
			dictAttributeValueControl.Clear();
			// Attributes are ordered by AttributeId, and values keep their source order.
			var attributes = BriverenRepositoryService.GetAvailableTagAttributes().OrderBy(a => a.AttributeId).ToList();

			var layout = FindViewById<LinearLayout>(Resource.Id.layAvailableAttributesItems);
			layout.RemoveAllViewsInLayout();

			foreach (var attribute in attributes)
			{
				var textView = new TextView(Context, null, Resource.Style.briveren_TagCategoryTitleTextAppearance);
				textView.Text = attribute.Name;
				textView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				layout.AddView(textView);

				foreach (var availableAttributeValue in attribute.AvailableAttributeValues)
				{
					var checkBox = new CheckBox(Context);
					checkBox.Text = availableAttributeValue.Name;
					checkBox.CheckedChange += chkBox_CheckedChange;
					checkBox.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					layout.AddView(checkBox);

					dictControlAttributeValue.Add(checkBox, availableAttributeValue);
					dictAttributeValueControl.Add(availableAttributeValue, checkBox);
				}
			}
		}

		void chkBox_CheckedChange(System.Object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// Only checking acts; e.g. checking Blue under Color unchecks Red, while unchecking
			// Blue leaves the others as they are. Any sibling not added by RefreshItems makes the
			// lookup throw KeyNotFoundException.
			if (((CheckBox)sender).Checked)
			{
				var selectedAttributeValue = dictControlAttributeValue[(CheckBox)sender];
				foreach (var av in selectedAttributeValue.Attribute.AvailableAttributeValues)
				{
					if (av != selectedAttributeValue)
						dictAttributeValueControl[av].Checked = false;
				}
			}
		}

		public int[] SelectedAttributeValuIds
		{
			get
			{
				// Recomputed from the checkboxes on every read, so it reflects the screen, not the
				// last value set.
				lock (locker)
				{
					UpdateSelectionFromControl();
					return selectedAttributeValuIds;
				}
			}
			set
			{
				selectedAttributeValuIds = value;
				UpdateSelectionToControl();
			}
		}

		/// <summary>
		/// Only checks boxes and never unchecks them, and null does nothing. Setting two ids of one
		/// attribute leaves the later one checked, because each check unchecks its siblings.
		/// </summary>
		public void UpdateSelectionToControl()
		{
			if (selectedAttributeValuIds == null)
				return;
			foreach (var attributeValueId in selectedAttributeValuIds)
			{
				foreach (var kv in dictAttributeValueControl)
				{
					if (kv.Key.AttributeValueId == attributeValueId)
						kv.Value.Checked = true;
				}
			}
		}

		private void UpdateSelectionFromControl()
		{
			List<int> attributeValueIds = new List<int>();
			foreach (var cv in dictControlAttributeValue)
			{
				if (cv.Key.Checked)
					attributeValueIds.Add(cv.Value.AttributeValueId);
			}
			// Ids follow the dictionary's enumeration order.
			selectedAttributeValuIds = attributeValueIds.ToArray();
		}
		#endregion
	}
}
