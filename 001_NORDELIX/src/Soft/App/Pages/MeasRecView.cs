using System;
using Xamarin.Forms;
using static NORDELIX.Soft.App.Pages.Variables;
using NORDELIX.DL;

namespace NORDELIX.Soft.App.Pages
{
	class MeasRecLink
	{
		private MeasRecord measrec;

		public MeasRecLink(MeasRecord measrecord)
		{
			measrec = measrecord;
		}


		public MeasRecord MeasRec { get => measrec; set => measrec = value; }

		public string Text
		{
			get
			{
				/// zwraca sformatowane dane o ponizszej strukturze:
				/// czas|kanal 0|kanal 1|kanal 2|kanal 3
				/// spacja w limiterach potrzebna jest dla detekcji klcniec w pozycje tylko na czasie
				string temp = "";
				if (!measrec.IsEmpty)
				{
					// format kolumny czasu (data) + formatowanie milisekund + format tekstu kolumny
					temp = String.Format(TimeColFormat, measrec.Time.ToString(""));
					if (Assistant.TimeWithMilliseconds)
					{
						temp = String.Concat(temp,".",measrec.Time.ToString("fff"));
					}
					// ChColFormat is indexed by channel position, hidden channels included, so it
					// needs at least as many entries as Assistant.Channels.
					for (int i = 0; i < Assistant.Channels.Count; i++)
					{
						NORDELIX.DL.Evaluation.Channels.Channel Channeli = Assistant.Channels[i];
						if (Channeli.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard))
						{
							double val = Channeli.AdjustValue(measrec.GetVal(i));
							temp += String.Format(ChColFormat[i], Channeli.ValToText(val));
						}
					}
				}
				// format calego wyrazenia w limiterach: " "
				temp = " " + temp + " ";
				return temp;
			}
			// The empty setter lets bindings assign the property without changing the row.
			set { }
		}

		public Color Color
		{
			get
			{
				// A null or empty record falls back to the background color, while Text reads
				// measrec without a null check.
				if(measrec!=null)
				{
					if (!measrec.IsEmpty)
					{
						if (measrec.IsTemporary)
						{
							return Color.Beige;
						}
						else
						{
							return Color.White;
						}
					}
				}
				// for this to apper on the same height line as "Czas" label with an edge line
				return AppColor.Background;
			}
			set { }
		}
	}

	public class MeasRecDataTemplateSelector : DataTemplateSelector
	{
		private readonly DataTemplate MeasRecTemplate;

		public MeasRecDataTemplateSelector()
		{
			// One template serves every row, so all labels share these settings.
			MeasRecTemplate = new DataTemplate(() =>
			{
				Label label = new Label
				{
					FontFamily = TableFontFamily,
					FontSize = TableFontSize,
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill,
					TextColor = Color.Black,
				};
				
				label.SetBinding(Label.TextProperty, "Text");
				label.SetBinding(Label.BackgroundColorProperty, "Color");
				// This is read when each label is built, so later changes affect only labels
				// created afterwards.
				if(CenterTableData)
				{
					label.VerticalTextAlignment = TextAlignment.Center;
				}
				return label;
			});
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			return MeasRecTemplate;
		}
	}
}
