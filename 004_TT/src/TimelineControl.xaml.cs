/*
 * Hosts a timeline control that the authoring manager builds inside gridMain, registers it with
 * the timeline manager, and drives its Translate property from the slider. CreateTimelineControl
 * needs the constructor to have run first, because InitializeComponent creates gridMain and the
 * slider it uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TT;
using System.Windows.Data;

namespace TT
{
	public partial class TimelineControl : UserControl
	{

        #region Default Constructor

        public TimelineControl()
        {
			InitializeComponent();              
        }

		#endregion Default Constructor


        #region Methods

		public void CreateTimelineControl()
		{
			// Create the control we want, inject it in manager
			// the manager will create and init it, then return it
			ITimelineControl itc = Singleton<AuthoringManager>.Instance.TimelineControl(this.gridMain);

			Singleton<TimelineManager>.Instance.Init(itc);


			// Bind the slider
			MultiBinding multiBind = new MultiBinding();
			multiBind.Mode = BindingMode.OneWay;
			// The converter recomputes Translate whenever the slider value, Scale or ZoomLevel
			// changes, and it receives them in this order.
			multiBind.Bindings.Add(new Binding("Value") { Source = this.sldTimeLine.slider, Mode = BindingMode.OneWay });
			multiBind.Bindings.Add(new Binding("Scale") { Source = itc, Mode = BindingMode.OneWay });
			multiBind.Bindings.Add(new Binding("ZoomLevel") { Source = itc, Mode = BindingMode.OneWay });
			multiBind.Converter = new TT.Converters.AuthoringTimelineControlTranslationConverter();

			BindingOperations.SetBinding(itc as DependencyObject, DependencyPropertyHelper<double>.GetDependencyProperty(itc, "Translate"), multiBind);
        }

		#endregion Methods


		#region Properties
		
		public Slider Slider
		{
			get { return this.sldTimeLine.slider; }
		}

		#endregion Properties
    }
}
