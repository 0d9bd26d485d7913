/*
 * Ties one con-file option to a fixed list of value and display-name pairs, and tracks which pair
 * is selected. Reading looks up the stored value and falls back to the default name, raising the
 * caller's change flag; writing stores the selected item's value. Value lookups use StrUtils.Eq,
 * while name lookups use exact ==. ToString returns the name, so list controls show the display
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using FH2Common;

namespace FH2Launcher.Configs
{
	public class ConValueItem
	{
		public string Value { get; private set; }
		public string Name { get; private set; }

		public ConValueItem(string value, string name)
		{
			Value = value;
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class ConValueContainer
	{
		public string ConOption { get; private set; }
		public string DefaultName { get; private set; }

		public List<ConValueItem> Items { get; private set; }

		public ConValueItem SelectedItem { get; set; }

		/// <summary>
		/// The getter throws NullReferenceException while nothing is selected, and the setter
		/// throws InvalidOperationException for an unknown name because GetByName uses First.
		/// </summary>
		public string SelectedName
		{
			get
			{
				return SelectedItem.Name;
			}
			set
			{
				SelectedItem = GetByName(value);
			}
		}

		/// <summary>
		/// values_names alternates value and name, and each element is turned into text by
		/// ToString. For example, (0, "Off", 1, "On") gives two items, "0"/"Off" and "1"/"On", so
		/// the count must be even.
		/// </summary>
		public ConValueContainer(string conOption, string defaultName, params object[] values_names)
		{
			ConOption = conOption;
			DefaultName = defaultName;

			var count = values_names.Count();
			Items = new List<ConValueItem>(count/2);

			for (int i = 0; i < count; i += 2)
				AddItem(values_names[i].ToString(), values_names[i+1].ToString());
		}

		public void Clear()
		{
			SelectedItem = null;
			Items.Clear();
		}

		public void AddItem(string value)
		{
			Items.Add(new ConValueItem(value, value));
		}

		public void AddItem(string value, string name)
		{
			Items.Add(new ConValueItem(value, name));
		}

		public void RemoveItem(ConValueItem item)
		{
			Items.Remove(item);
		}

		/// <summary>
		/// The flag is only ever set to true, never cleared, so one flag can gather changes over
		/// many containers. If DefaultName is not among the items, the fallback throws.
		/// </summary>
		public void SetSelectedItem(string value, ref bool changeFlag)
		{
			SelectedItem = TryFindByValue(value);

			if (SelectedItem == null)
			{
				SelectedItem = GetByName(DefaultName);
				changeFlag = true;
			}
		}

		public void ReadFromCon(ConFile con, ref bool changeFlag)
		{
			SetSelectedItem(con.GetStrOption(ConOption, null), ref changeFlag);
		}

		public void WriteToCon(ConFile con, bool force_quotes = false)
		{
			con.SetStrOption(ConOption, SelectedItem.Value, force_quotes);
		}

		public ConValueItem GetByValue(string value)
		{
			// First throws when nothing matches; the TryFind variants below return null instead.
			return Items.Where(item => StrUtils.Eq(item.Value, value)).First();
		}

		public ConValueItem GetByName(string name)
		{
			return Items.Where(item => item.Name == name).First();
		}

		public ConValueItem this[string name]
		{
			get
			{
				return GetByName(name);
			}
		}

		public ConValueItem TryFindByValue(string value)
		{
			return Items.Where(item => StrUtils.Eq(item.Value, value)).FirstOrDefault();
		}

		public ConValueItem TryFindByName(string name)
		{
			return Items.Where(item => item.Name == name).FirstOrDefault();
		}

	}
}
