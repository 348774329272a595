/*
 * Hosts a Windows Forms window with an ink panel, where a user either enrolls signatures or has
 * one recognized, depending on the mode field set from the Mode menu. In both modes the Recognize
 * button turns the ink held by myInkCollector into SignProperties features and builds a Signature
 * from them. It then calls DeleteInkCollector, which swaps in a fresh collector so the panel is
 * empty for the next drawing. Enrollment buffers samples in signatureData, writes all ten to the
 * database together and then calls Signature.CalculateEtalon for that person. Recognition passes
 * the trial Signature to SignRecognize and shows the returned person's names in the three text
 * boxes. Tablet reports from ReportTablet and ReportOnEachTablet appear when a tablet is added and
 * from the Help menu.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;
using System.IO;
using RecognizeSignature.DataBase;

namespace RecognizeSignature
{
	/// <summary>
	/// Main form for collecting and recognizing signatures.
	/// </summary>
	public class FormSign : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button btnRecognize;
		private System.Windows.Forms.Button btnClear;		

		/// <summary>
		/// Receives one Windows file-time value each time the collector raises NewPackets.
		/// </summary>
		private ArrayList theTimeTick = new ArrayList();
 
		/// <summary>
		/// The current enrollment batch of Signature objects, not yet written to the database. It
		/// grows by one per Add click, and all of them are created in the database and the list is
		/// cleared once it reaches ten.
		/// </summary>
		private System.Collections.ArrayList signatureData = new System.Collections.ArrayList();
				
		/// <summary>
		/// The collector bound to panelInk. DeleteInkCollector disposes and replaces it, so code
		/// must read this field each time rather than keep an earlier reference.
		/// </summary>
		private Microsoft.Ink.InkCollector myInkCollector;

        private System.Windows.Forms.Label lSignature;
        private System.Windows.Forms.Panel panelInk;

		private int mode = 0;  // 0 - recognize   1 - input data

		/// <summary>
		/// Database id of the person being enrolled. It is set while the first sample of a batch is
		/// handled and is stamped on every later sample of that batch.
		/// </summary>
		private int PersonId = 0;

		private System.Windows.Forms.Label lFName;
        private System.Windows.Forms.Label lSName;
        private System.Windows.Forms.Label lLName;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuMode;
        private System.Windows.Forms.MenuItem menuMethod;
        private System.Windows.Forms.MenuItem menuAbout;
        private System.Windows.Forms.MenuItem menuHelp;
        private System.Windows.Forms.MenuItem menuRecognize;
        private System.Windows.Forms.MenuItem menuInputData;
        private System.Windows.Forms.TextBox tbFName;
        private System.Windows.Forms.TextBox tbSName;
        private System.Windows.Forms.TextBox tbLName;
        private System.Windows.Forms.MenuItem menuEvklid;
        private System.Windows.Forms.MenuItem menuMahalanobis;
        private System.ComponentModel.Container components = null;
		
        public FormSign()
		{
			InitializeComponent();			
			// Must come after InitializeComponent, because the collector attaches to the window
			// handle of panelInk, which exists only once the panel has been created.
			myInkCollector = new Microsoft.Ink.InkCollector(panelInk.Handle);			
			myInkCollector.Enabled = true;

			mode = 0;
			
			Guid[] guids = {
							PacketProperty.X,
							PacketProperty.Y,
							PacketProperty.NormalPressure,
							PacketProperty.TimerTick
			};
			
			// Stroke and NewPackets are wired only to this first collector; the replacements made
			// in DeleteInkCollector are built separately here in the file.
			myInkCollector.Stroke +=new InkCollectorStrokeEventHandler(MyStrokeHandler);
			myInkCollector.NewPackets +=new InkCollectorNewPacketsEventHandler(MyPacketHandler);
			
			myInkCollector.TabletAdded +=
				new InkCollectorTabletAddedEventHandler(TabletAdded_Event);
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed members are released only on an explicit Dispose, not when called from a
			// finalizer, following the standard disposing pattern. The ink collector is released
			// alongside the designer components.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				myInkCollector.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.btnRecognize = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.lSignature = new System.Windows.Forms.Label();
            this.panelInk = new System.Windows.Forms.Panel();
            this.lFName = new System.Windows.Forms.Label();
            this.lSName = new System.Windows.Forms.Label();
            this.lLName = new System.Windows.Forms.Label();
            this.tbFName = new System.Windows.Forms.TextBox();
            this.tbSName = new System.Windows.Forms.TextBox();
            this.tbLName = new System.Windows.Forms.TextBox();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuMode = new System.Windows.Forms.MenuItem();
            this.menuRecognize = new System.Windows.Forms.MenuItem();
            this.menuInputData = new System.Windows.Forms.MenuItem();
            this.menuMethod = new System.Windows.Forms.MenuItem();
            this.menuEvklid = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.menuHelp = new System.Windows.Forms.MenuItem();
            this.menuMahalanobis = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // btnRecognize
            // 
            this.btnRecognize.Location = new System.Drawing.Point(216, 208);
            this.btnRecognize.Name = "btnRecognize";
            this.btnRecognize.TabIndex = 0;
            this.btnRecognize.Text = "&Recognize";
            this.btnRecognize.Click += new System.EventHandler(this.btnRecognize_Click);
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(312, 208);
            this.btnClear.Name = "btnClear";
            this.btnClear.TabIndex = 1;
            this.btnClear.Text = "&Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // lSignature
            // 
            this.lSignature.Location = new System.Drawing.Point(216, 24);
            this.lSignature.Name = "lSignature";
            this.lSignature.Size = new System.Drawing.Size(100, 16);
            this.lSignature.TabIndex = 2;
            this.lSignature.Text = "Signature ";
            // 
            // panelInk
            // 
            this.panelInk.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.panelInk.Location = new System.Drawing.Point(216, 48);
            this.panelInk.Name = "panelInk";
            this.panelInk.Size = new System.Drawing.Size(288, 128);
            this.panelInk.TabIndex = 3;
            // 
            // lFName
            // 
            this.lFName.Location = new System.Drawing.Point(16, 56);
            this.lFName.Name = "lFName";
            this.lFName.Size = new System.Drawing.Size(64, 16);
            this.lFName.TabIndex = 4;
            this.lFName.Text = "First Name";
            // 
            // lSName
            // 
            this.lSName.Location = new System.Drawing.Point(16, 104);
            this.lSName.Name = "lSName";
            this.lSName.Size = new System.Drawing.Size(80, 16);
            this.lSName.TabIndex = 5;
            this.lSName.Text = "Second Name";
            // 
            // lLName
            // 
            this.lLName.Location = new System.Drawing.Point(16, 152);
            this.lLName.Name = "lLName";
            this.lLName.Size = new System.Drawing.Size(64, 23);
            this.lLName.TabIndex = 6;
            this.lLName.Text = "Last Name";
            // 
            // tbFName
            // 
            this.tbFName.Location = new System.Drawing.Point(96, 56);
            this.tbFName.Name = "tbFName";
            this.tbFName.Size = new System.Drawing.Size(104, 20);
            this.tbFName.TabIndex = 8;
            this.tbFName.Text = "";
            // 
            // tbSName
            // 
            this.tbSName.Location = new System.Drawing.Point(96, 104);
            this.tbSName.Name = "tbSName";
            this.tbSName.Size = new System.Drawing.Size(104, 20);
            this.tbSName.TabIndex = 9;
            this.tbSName.Text = "";
            // 
            // tbLName
            // 
            this.tbLName.Location = new System.Drawing.Point(96, 152);
            this.tbLName.Name = "tbLName";
            this.tbLName.Size = new System.Drawing.Size(104, 20);
            this.tbLName.TabIndex = 10;
            this.tbLName.Text = "";
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuMode);
            this.mainMenu.MenuItems.Add(this.menuMethod);
            this.mainMenu.MenuItems.Add(this.menuAbout);
            // 
            // menuMode
            // 
            this.menuMode.Index = 0;
            this.menuMode.MenuItems.Add(this.menuRecognize);
            this.menuMode.MenuItems.Add(this.menuInputData);
            this.menuMode.Text = "Mode";
            // 
            // menuRecognize
            // 
            this.menuRecognize.Checked = true;
            this.menuRecognize.Index = 0;
            this.menuRecognize.Text = "Recognize";
            this.menuRecognize.Click += new System.EventHandler(this.menuRecognize_Click);
            // 
            // menuInputData
            // 
            this.menuInputData.Index = 1;
            this.menuInputData.Text = "Collection of Signature";
            this.menuInputData.Click += new System.EventHandler(this.menuInputData_Click);
            // 
            // menuMethod
            // 
            this.menuMethod.Index = 1;
            this.menuMethod.MenuItems.Add(this.menuEvklid);
            this.menuMethod.MenuItems.Add(this.menuMahalanobis);
            this.menuMethod.Text = "Method";
            // 
            // menuEvklid
            // 
            this.menuEvklid.Checked = true;
            this.menuEvklid.Index = 0;
            this.menuEvklid.Text = "Evklid Distance";
            // 
            // menuAbout
            // 
            this.menuAbout.Index = 2;
            this.menuAbout.MenuItems.Add(this.menuHelp);
            this.menuAbout.Text = "About";
            // 
            // menuHelp
            // 
            this.menuHelp.Index = 0;
            this.menuHelp.Text = "Help";
            this.menuHelp.Click += new System.EventHandler(this.menuHelp_Click);
            // 
            // menuMahalanobis
            // 
            this.menuMahalanobis.Index = 1;
            this.menuMahalanobis.Text = "Mahalanobis Distance";
            // 
            // FormSign
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(520, 257);
            this.Controls.Add(this.tbLName);
            this.Controls.Add(this.tbSName);
            this.Controls.Add(this.tbFName);
            this.Controls.Add(this.lLName);
            this.Controls.Add(this.lSName);
            this.Controls.Add(this.lFName);
            this.Controls.Add(this.panelInk);
            this.Controls.Add(this.lSignature);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnRecognize);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu;
            this.Name = "FormSign";
            this.Text = "Recognize Signature";
            this.Load += new System.EventHandler(this.FormSign_Load);
            this.ResumeLayout(false);

		}			
		/// <summary>
		/// Windows Forms and the COM-based ink components both require a single-threaded apartment
		/// on the UI thread.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new FormSign());
		}

		private void FormSign_Load(object sender, System.EventArgs e)
		{
		}

		public void MyStrokeHandler(object sender, InkCollectorStrokeEventArgs e)
		{
		}
		public void MyPacketHandler(object sender, InkCollectorNewPacketsEventArgs e)
		{
			// ToFileTime gives 100-nanosecond intervals since 1601 UTC, so the differences between
			// stored values measure elapsed time between packet bursts.
			theTimeTick.Add(DateTime.Now.ToFileTime());
		}					
		void TabletAdded_Event(System.Object sender, Microsoft.Ink.InkCollectorTabletAddedEventArgs e)
		{
			// Shows the full capability report for the tablet that was just plugged in.
			MessageBox.Show(ReportTablet(e.Tablet));
		}
		/// <summary>
		/// Checks by reflection whether the ink collector type can be resolved and instantiated. It
		/// returns false when either the type lookup or the created instance is null.
		/// </summary>
		bool AreTabletComponentsInstalled()
		{
			Type InkCollectorType = Type.GetType("Microsoft.Ink.InkCollector");
			if (InkCollectorType == null)
				return false;
			Object objInkCollector = Activator.CreateInstance(InkCollectorType); 
			if (objInkCollector == null)
				return false;
			return true;			
		}
		// Listed is a helper function for a sample. It works for the Tablet PC 
		// components, which are included in Microsoft Windows XP Tablet PC Edition.
		public string ReportOnEachTablet()
		{
			Tablets theTablets = new Tablets();

			string strDisplayTabletInfo = "\r\n";
			// Builds one report section per installed tablet, in the same layout ReportTablet uses
			// for a single tablet.
			foreach(Tablet theTablet in theTablets)
			{
				strDisplayTabletInfo += "Tablet Name: " + theTablet.Name + "\r\n";
				// The default tablet is identified by comparing names, so every tablet whose name
				// matches the default's is marked "(Default)".
				if(theTablets.DefaultTablet.Name.Equals(theTablet.Name))
					strDisplayTabletInfo += "(Default)\r\n";
				strDisplayTabletInfo += "PlugAndPlayId: " +
					theTablet.PlugAndPlayId + "\r\n";
				strDisplayTabletInfo += "HardwareCapabilities: " +
					theTablet.HardwareCapabilities + "\r\n";
				// Each capability flag is tested separately with a bitwise AND, so a tablet with
				// several flags gets one indented line per flag.
				if((theTablet.HardwareCapabilities & TabletHardwareCapabilities.CursorMustTouch) != 0)
					strDisplayTabletInfo += "    CursorMustTouch\r\n";
				if((theTablet.HardwareCapabilities & TabletHardwareCapabilities.CursorsHavePhysicalIds) != 0)
					strDisplayTabletInfo += "    CursorsHavePhysicalIds\r\n";
				if((theTablet.HardwareCapabilities & TabletHardwareCapabilities.HardProximity) != 0)
					strDisplayTabletInfo += "    HardProximity\r\n";
				if((theTablet.HardwareCapabilities & TabletHardwareCapabilities.Integrated) != 0)
					strDisplayTabletInfo += "    Integrated\r\n";
				strDisplayTabletInfo += "MaximumInputRectangle " +
					theTablet.MaximumInputRectangle.ToString() + "\r\n";
				strDisplayTabletInfo += "IsPacketPropertySupported:\r\n";
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.AltitudeOrientation,
					"AltitudeOrientation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.AzimuthOrientation,
					"AzimuthOrientation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.ButtonPressure,
					"ButtonPressure");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.NormalPressure,
					"NormalPressure");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.PacketStatus,
					"PacketStatus");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.PitchRotation,
					"PitchRotation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.RollRotation,
					"RollRotation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.SerialNumber,
					"SerialNumber");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.TangentPressure,
					"TangentPressure");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.TimerTick,
					"TimerTick");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.TwistOrientation,
					"TwistOrientation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.X, "X");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.XTiltOrientation,
					"XTiltOrientation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.Y, "Y");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.YawRotation,
					"YawRotation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.YTiltOrientation,
					"YTiltOrientation");
				strDisplayTabletInfo +=
					GetProperty(theTablet, PacketProperty.Z, "Z");
				strDisplayTabletInfo += "\r\n";
			}
			return strDisplayTabletInfo;
		}

        /// <summary>
        /// Produces the same text as one section of ReportOnEachTablet, but without the
        /// default-tablet marker.
        /// </summary>
        public string ReportTablet(Tablet theTablet)
        {
            string strDisplayTabletInfo = "\r\n";
            strDisplayTabletInfo += "Tablet Name: " + theTablet.Name + "\r\n";
            strDisplayTabletInfo += "PlugAndPlayId: " +
                theTablet.PlugAndPlayId + "\r\n";
            strDisplayTabletInfo += "HardwareCapabilities: " +
                theTablet.HardwareCapabilities + "\r\n";
            if ((theTablet.HardwareCapabilities & TabletHardwareCapabilities.CursorMustTouch) != 0)
                strDisplayTabletInfo += "    CursorMustTouch\r\n";
            if ((theTablet.HardwareCapabilities & TabletHardwareCapabilities.CursorsHavePhysicalIds) != 0)
                strDisplayTabletInfo += "    CursorsHavePhysicalIds\r\n";
            if ((theTablet.HardwareCapabilities & TabletHardwareCapabilities.HardProximity) != 0)
                strDisplayTabletInfo += "    HardProximity\r\n";
            if ((theTablet.HardwareCapabilities & TabletHardwareCapabilities.Integrated) != 0)
                strDisplayTabletInfo += "    Integrated\r\n";
            strDisplayTabletInfo += "MaximumInputRectangle " +
                theTablet.MaximumInputRectangle.ToString() + "\r\n";
            strDisplayTabletInfo += "IsPacketPropertySupported:\r\n";
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.AltitudeOrientation,
                "AltitudeOrientation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.AzimuthOrientation,
                "AzimuthOrientation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.ButtonPressure,
                "ButtonPressure");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.NormalPressure,
                "NormalPressure");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.PacketStatus,
                "PacketStatus");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.PitchRotation,
                "PitchRotation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.RollRotation,
                "RollRotation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.SerialNumber,
                "SerialNumber");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.TangentPressure,
                "TangentPressure");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.TimerTick,
                "TimerTick");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.TwistOrientation,
                "TwistOrientation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.X, "X");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.XTiltOrientation,
                "XTiltOrientation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.Y, "Y");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.YawRotation,
                "YawRotation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.YTiltOrientation,
                "YTiltOrientation");
            strDisplayTabletInfo +=
                GetProperty(theTablet, PacketProperty.Z, "Z");
            strDisplayTabletInfo += "\r\n";
            return strDisplayTabletInfo;
        }

        public string GetProperty(Tablet theTablet, Guid theGuid, string name)
		{
            string strProperty = "";
            // Properties the tablet does not report yield an empty string, so they are left out of
            // the list entirely.
            if (theTablet.IsPacketPropertySupported(theGuid))
            {
                TabletPropertyMetrics theTabletPropertyMetrics =
                    theTablet.GetPropertyMetrics(theGuid);
                strProperty += "    " + name + "\r\n        Max: " + theTabletPropertyMetrics.Maximum.ToString() +
                    "\r\n        Min: " + theTabletPropertyMetrics.Minimum.ToString() +
                    "\r\n        Resolution: " + theTabletPropertyMetrics.Resolution.ToString() +
                    "\r\n        Units: " + theTabletPropertyMetrics.Units +
                    "\r\n";
            }
            return strProperty;
        }

        private void btnRecognize_Click(object sender, System.EventArgs e)
        {
			// The same button stores an enrollment sample in mode 1 and runs recognition in mode
			// 0. Recognition is always requested with method 0.
			if(mode==0)
				this.RecognizeSignature(0);
			if(mode==1)
				SaveSignature();
        }
		private void SaveSignature()
		{
			// Features must be read before DeleteInkCollector runs further down, because that call
			// disposes the collector these values come from.
			SignProperties sign = new SignProperties(myInkCollector);

			System.Drawing.Point GC = sign.properties.GetGeometCenter();
			System.Drawing.Point WC = sign.properties.GetWeightCenter();

			double middleDistance = sign.properties.GetDistanceCenters();
			double angle = sign.properties.GetAngle_GC_WC();
			double X_dispersia = sign.properties.GetDispersia("X");
			double Y_dispersia = sign.properties.GetDispersia("Y");
			double P_dispersia = sign.properties.GetDispersia("P");
			int Strokes = sign.properties.NumberStrokes;
			int Pixels = sign.properties.NumberPixels;
			int width = sign.properties.Width;
			double length = sign.properties.Length;
			double complexity = sign.properties.Complexity;
			int kind = 0;

			Person person = new Person();

			// The person is looked up only for the first of the ten samples; the later nine reuse
			// the PersonId stored here. Clear does not empty signatureData; choosing collection
			// mode again drops a half-collected batch.
			if(signatureData.Count==0)
			{
				string F_name = tbFName.Text;
				string S_name = tbSName.Text;
				string L_name = tbLName.Text;

				person = new Person("1234567890",F_name,S_name,L_name);

				// On a missing name the method returns before the sample is stored or the panel is
				// cleared, so the drawn ink remains on the panel for another try.
				if(F_name=="" || S_name=="" || L_name=="")
				{
					MessageBox.Show("Please insert F_name or S_name or L_name!");
					return;
				}

				// Single quotes are doubled so they stay inside the SQL string literal. For
				// example, a last name O'Neil becomes L_name='O''Neil'.
				string condition = "F_name='" + F_name.Replace("'", "''") + "' and S_name='" + S_name.Replace("'", "''") + "' and L_name='" + L_name.Replace("'", "''") + "'";

				Object[] people = person.Find(condition);

				// When no row matches, a new person is created and its id is read from person.id
				// after Create. Otherwise the first match is used, even if several people share
				// all three names.
				if(people.Length==0)
				{
					person.Create();
					PersonId = person.id;				
				}
				else
					PersonId = ((Person)people[0]).id;
			}

			// The raw ink is serialized into the Signature here, before the collector is disposed.
			string str = SignProperties.SaveInkCollectorToString(myInkCollector);

			Signature signature = new Signature(middleDistance, angle, X_dispersia, Y_dispersia,
                           P_dispersia, str, PersonId,
						   Strokes,Pixels, width, length, complexity, kind);

			signatureData.Add(signature);
	
			DeleteInkCollector();

			// Shows the number of the next sample to draw. After the third sample is stored, Count
			// is 3 and the label reads "Signature: 4".
			lSignature.Text = "Signature: " + (signatureData.Count+1);

			// With nine samples buffered, the next click completes the batch, so the button is
			// relabeled Save.
			if(signatureData.Count==9)
				btnRecognize.Text = "&Save";

			// Nothing is written to the database until the tenth sample arrives. The etalon is
			// calculated only after all ten rows have been created, and then the UI returns to
			// sample one with empty name fields.
			if(signatureData.Count==10)
			{
				for(int i=0;i<signatureData.Count;i++)
					((Signature)signatureData[i]).Create();

				Signature.CalculateEtalon(PersonId);

				signatureData.Clear();
				btnRecognize.Text = "&Add";
				lSignature.Text = "Signature: 1";
				tbFName.Text = "";
				tbSName.Text = "";
				tbLName.Text = "";
			}
		}
		private void RecognizeSignature(int method)
		{
			SignProperties sign = new SignProperties(myInkCollector);

			System.Drawing.Point GC = sign.properties.GetGeometCenter();
			System.Drawing.Point WC = sign.properties.GetWeightCenter();

			double middleDistance = sign.properties.GetDistanceCenters();
			double angle = sign.properties.GetAngle_GC_WC();
			double X_dispersia = sign.properties.GetDispersia("X");
			double Y_dispersia = sign.properties.GetDispersia("Y");
			double P_dispersia = sign.properties.GetDispersia("P");
			int Strokes = sign.properties.NumberStrokes;
			int Pixels = sign.properties.NumberPixels;
			int width = sign.properties.Width;
			double length = sign.properties.Length;
			double complexity = sign.properties.Complexity;
			int kind = 0;

			// The trial signature carries no ink string and person id 0, because it is only
			// compared and never stored.
			RecognizeSignature.DataBase.Signature trialSignature =
				new RecognizeSignature.DataBase.Signature(middleDistance, angle, X_dispersia, Y_dispersia,
				P_dispersia, "", 0,
				Strokes, Pixels, width, length, complexity, kind);

			
			switch(method)
			{
				case 0:					
					// Fills the name boxes with whichever person the Euclidean-distance match
					// returns, then clears the panel for the next attempt.
					RecognizeSignature.DataBase.Person person = SignRecognize.RecognizeSignaturePerson_Evklid(trialSignature);
					tbFName.Text = person.F_name;
					tbSName.Text = person.S_name;
					tbLName.Text = person.L_name; 
					DeleteInkCollector();

					break;
				case 1:					
					break;
				case 2:					
						break;
				case 3:					
					break;
			}

		}
		
		private void menuHelp_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(ReportOnEachTablet());
		}

		private void menuRecognize_Click(object sender, System.EventArgs e)
		{
			// Both branches leave Recognize checked and Collection unchecked, and both switch the
			// button and label back to recognition text. The buffered enrollment batch is left as
			// it is.
			if(menuRecognize.Checked)
			{
				mode=0;
				menuInputData.Checked = false;
				btnRecognize.Text = "Recognize";
				lSignature.Text = "Signature";
			}
			else
			{
				mode=0;
				menuRecognize.Checked = true;
				menuInputData.Checked = false;
				btnRecognize.Text = "Recognize";
				lSignature.Text = "Signature";
			}
		}

		/// <summary>
		/// Starts a new batch at sample one, dropping any half-collected one, and clears the panel
		/// so the first sample starts without ink from recognition mode.
		/// </summary>
		private void menuInputData_Click(object sender, System.EventArgs e)
		{
			if(menuInputData.Checked)
			{
				mode=1;
				menuRecognize.Checked = false;
				btnRecognize.Text = "Add";
				lSignature.Text = "Signature: 1";
				signatureData.Clear();
				DeleteInkCollector();
			}
			else
			{
				mode=1;
				menuInputData.Checked = true;
				menuRecognize.Checked = false;
				btnRecognize.Text = "Add";
				lSignature.Text = "Signature: 1";
				signatureData.Clear();
				DeleteInkCollector();
			}		
		}

		/// <summary>
		/// Throws away the current drawing by disposing the collector and attaching a new one to
		/// the same panel.
		/// </summary>
		private void DeleteInkCollector()
		{
			myInkCollector.Dispose();
			myInkCollector = new Microsoft.Ink.InkCollector(panelInk.Handle);			
			myInkCollector.Enabled = true;
			// The new collector holds no strokes, so repainting the panel erases the old ink from
			// the screen.
			panelInk.Invalidate();			
		}
		private void CreateInkCollector()
		{
			myInkCollector = new Microsoft.Ink.InkCollector(panelInk.Handle); 
			myInkCollector.Enabled = true;
		}

		/// <summary>
		/// Discards only the current drawing. The sample counter and the buffered samples stay as
		/// they are.
		/// </summary>
		private void btnClear_Click(object sender, System.EventArgs e)
		{
			DeleteInkCollector();
		}   
    }
}
