/*
 * Defines a catalogue of output functions, each with a display name, option labels and a channel
 * count, and a WPF dialog that edits one function setting. The dialog fills its function list from
 * the catalogue. Each time the function selection changes, it rebuilds the option and channel
 * lists, hiding either list when the function has no options or only one channel. The caller's
 * parameter object is changed only when OK is pressed, which also closes the dialog with a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OutFuncEd;

namespace OutFuncEd
{
    public class func_const
    {
        /// <summary>
        /// Must equal the number of entries filled in the constructor, because the dialog loops to
        /// this count and indexes func_list directly.
        /// </summary>
        public const int func_list_size = 9; //!< Total number of output functions available for configuration.

        //! List of output functions available for configuration.
        public list_opt[] func_list;

        //! Configuration list of output functions and their attributes.
        public func_const()
        {
            // Array positions are the values stored in funcEdParams.Func, so reordering changes
            // saved meanings. For example, index 7 has no options and 8 channels, which gives
            // channel letters A to H in the dialog.
            func_list = new list_opt[func_list_size];
            func_list[0] = new list_opt("Off", 0, 1);
            func_list[1] = new list_opt("Steady On", 0, 1);
            func_list[2] = new list_opt("Alternating", 3, 2);
            // list_opt creates each option slot as an empty string, so these lines only fill
            // labels, and each index must stay below the opt_size given above.
            func_list[2].options[0] = "60 BPM";
            func_list[2].options[1] = "90 BPM";
            func_list[2].options[2] = "120 BPM";
            func_list[3] = new list_opt("MultiFlash", 0, 2);
            func_list[4] = new list_opt("Penta Pulse", 3, 2);
            func_list[4].options[0] = "Slow";
            func_list[4].options[1] = "Medium";
            func_list[4].options[2] = "Fast";
            func_list[5] = new list_opt("Penta Pulse (With Pause)", 3, 2);
            func_list[5].options[0] = "Slow";
            func_list[5].options[1] = "Medium";
            func_list[5].options[2] = "Fast";
            func_list[6] = new list_opt("Cyclic", 3, 2);
            func_list[6].options[0] = "Slow";
            func_list[6].options[1] = "Medium";
            func_list[6].options[2] = "Fast";
            func_list[7] = new list_opt("Arrow / Director", 0, 8);
            func_list[8] = new list_opt("Double Flash", 4, 2);
            func_list[8].options[0] = "60 BPM";
            func_list[8].options[1] = "75 BPM";
            func_list[8].options[2] = "90 BPM";
            func_list[8].options[3] = "120 BPM";
        }
    }

    public class funcEdParams
    {
        /// <summary>
        /// Func, Opt and Channel are zero-based indices into the catalogue, the option list and the
        /// channel letters.
        /// </summary>
        public byte Func;
        public byte Opt;
        public byte Channel;
        public UInt32 PwmFreq;
        public UInt32 PwmVal;
        public bool Polarity;
        public funcEdParams() { }
    }

    public class list_opt
    {
        public string name;
        public string[] options;
        public int opt_count;
        public int channels;
        public int ch_count;
        /// <summary>
        /// opt_size sets both the option array length and opt_count, and num_channels sets both
        /// channels and ch_count.
        /// </summary>
        public list_opt(string new_name, int opt_size, int num_channels)
        {
            this.opt_count = opt_size;
            this.ch_count = num_channels;
            this.name = new_name;
            this.options = new string[opt_size];
            // Pre-filling means an option that is never assigned shows as blank instead of null.
            for (int i = 0; i < opt_size; i++)
            {
                this.options[i] = "";
            }
            this.channels = num_channels;
        }
    }
}

namespace DALVIREX
{
    public partial class OutFuncEd : Window
    {
        bool _AllowPolarityEdit;
        bool _AllowPwmEdit;
        funcEdParams _edParam;
        func_const f_list;
        
        public OutFuncEd(func_const Functions, funcEdParams EditParameters, bool AllowPolarityEdit, bool AllowPwmEdit)
        {
            this.InitializeComponent();
            this._edParam = EditParameters;
            
            this._AllowPolarityEdit = AllowPolarityEdit;
            this._AllowPwmEdit = AllowPwmEdit;

            this.f_list = Functions;
            
            comboBox1.Items.Clear();
            for (ushort c = 0; c < func_const.func_list_size; c++)
            {
                comboBox1.Items.Add(this.f_list.func_list[c].name);
            }
            
            this.checkInvert.IsEnabled = this._AllowPolarityEdit;
            this.checkInvert.IsChecked = this._edParam.Polarity;
            
            // The handler is attached before SelectedIndex is set, so the next line fires it and
            // builds the option and channel lists before their indices are assigned below.
            comboBox1.SelectionChanged += ComboBox1_SelectionChanged;
            comboBox1.SelectedIndex = this._edParam.Func;
            comboBox3.SelectedIndex = this._edParam.Channel;
            comboBox2.SelectedIndex = this._edParam.Opt;
        }

        private void ComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no options the list is only hidden, so its old items and selection stay and OK
            // still stores that index.
            if(this.f_list.func_list[comboBox1.SelectedIndex].opt_count == 0)
            {
                this.comboBox2.Visibility = Visibility.Hidden;
            }
            else
            {
                //update list of options
                var old_index = comboBox2.SelectedIndex;
                comboBox2.Items.Clear();
                for(int i = 0; i < this.f_list.func_list[comboBox1.SelectedIndex].opt_count; i++)
                {
                    this.comboBox2.Items.Add(this.f_list.func_list[comboBox1.SelectedIndex].options[i]);
                }
                if(old_index < comboBox2.Items.Count && old_index >= 0)
                {
                    comboBox2.SelectedIndex = old_index;
                }
                else
                {
                    comboBox2.SelectedIndex = this._edParam.Opt;
                }
                this.comboBox2.Visibility = Visibility.Visible;
            }

            if (this.f_list.func_list[comboBox1.SelectedIndex].ch_count > 1)
            {
                var old_index = comboBox3.SelectedIndex;
                comboBox3.Items.Clear();
                for (int i = 0; i < this.f_list.func_list[comboBox1.SelectedIndex].ch_count; i++)
                {
                    // Channels are labelled with letters counting up from 'A', one for each
                    // channel in ch_count.
                    this.comboBox3.Items.Add((char)('A' + i));
                }
                if (old_index < comboBox3.Items.Count && old_index >= 0)
                {
                    comboBox3.SelectedIndex = old_index;
                }
                else
                {
                    comboBox3.SelectedIndex = this._edParam.Channel;
                }

                this.comboBox3.Visibility = Visibility.Visible;
            }
            else
            {
                // A single-channel function hides the list but leaves its items and selection
                // unchanged.
                this.comboBox3.Visibility = Visibility.Hidden;
            }
            
        }

        

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this._edParam.Func = (byte)comboBox1.SelectedIndex;
            // An empty selection of -1 becomes 255 when cast to byte in the default unchecked
            // context.
            this._edParam.Opt = (byte)comboBox2.SelectedIndex;
            this._edParam.Channel = (byte)comboBox3.SelectedIndex;
            // IsChecked is a nullable bool, so comparing it with true treats null as unchecked.
            if (this.checkInvert.IsChecked == true)
            {
                this._edParam.Polarity = true;
            }
            else
            {
                this._edParam.Polarity = false;
            }
            
            // Setting DialogResult closes the window and makes ShowDialog return true. Closing the
            // dialog any other way leaves the parameters untouched.
            DialogResult = true;
            
        }
    }
}
