/*
 * Lets the user pick a PHP script from the Plugins folder and build the list of variable names
 * passed to it, keeping the action's PluginTag in sync as JSON. The shared config object is the
 * working copy: after each edit, SaveConfig rebuilds it from the combo box and list box and
 * serializes it into the tag. The constructor loads the file list first, then restores a saved
 * configuration with the change handler detached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using LitJson;

using LpAction;
using LpSdk;
using LpSdk.UI;

namespace PHPPlugin
{
    /// <summary>
    /// php插件UI
    /// </summary>
    public partial class PHPUI : UserControl
    {
        public PHPUI(PluginAction plugin)
        {
            InitializeComponent();
            // _plugin is still null here, so if selecting the first file fires the change handler,
            // SaveConfig only updates config and writes nothing to the tag.
            LoadPHPFilesList();

            _plugin = plugin;
            // A new action with an empty tag keeps the defaults, and its tag is first written on
            // the user's first edit.
            if (plugin.PluginTag != "")
            {
                // Without detaching, setting SelectedItem would run SaveConfig while the list box
                // is still empty and overwrite the saved VarList in the tag.
                cbPluginName.SelectedIndexChanged -= cbPluginName_SelectedIndexChanged;

                config = LitJson.JsonMapper.ToObject<Config>(plugin.PluginTag);
                cbPluginName.SelectedItem = config.FileName;
                lbVarList.Items.Clear();
                foreach (var it in config.VarList)
                {
                    lbVarList.Items.Add(it);
                }
                cbPluginName.SelectedIndexChanged += cbPluginName_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        void SaveConfig()
        {
            // With no script listed, or the saved one gone, nothing is selected and the saved name is kept.
            if (cbPluginName.SelectedItem != null) config.FileName = cbPluginName.SelectedItem.ToString();
            // The list is rebuilt in list-box order, so both additions and removals are reflected.
            config.VarList.Clear(); 
            foreach (var vs in lbVarList.Items)
            {
                config.VarList.Add(vs.ToString());
            }
            if (_plugin != null)
            {
                _plugin.PluginTag = LitJson.JsonMapper.ToJson(config);
            }
        }

        /// <summary>
        /// 读取PHP脚本列表
        /// </summary>
        void LoadPHPFilesList()
        {
            cbPluginName.Items.Clear();
            
            foreach (string fd in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Plugins\\", "*.php"))
            {
                cbPluginName.Items.Add(Path.GetFileNameWithoutExtension(fd));
            }
            if (cbPluginName.Items.Count > 0)
            {
                // config.FileName is still empty when this runs from the constructor, so the first
                // script is selected.
                if (cbPluginName.Items.Contains(config.FileName)) cbPluginName.Text = config.FileName;
                else cbPluginName.SelectedIndex = 0;
            }
        }

        

        private void select1_Click(object sender, EventArgs e)
        {
            var ss = ShowSelectVariableFrm.Invoke(true, true, true, true, true);
            // Names already listed are skipped, and nothing is saved when the dialog returns no
            // selection.
            if (ss.Count > 0)
            {
                foreach (var s in ss)
                {
                    if (!lbVarList.Items.Contains(s))
                    {
                        lbVarList.Items.Add(s);
                    }
                }
                SaveConfig();
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (lbVarList.SelectedItem != null)
            {
                lbVarList.Items.Remove(lbVarList.SelectedItem);
                SaveConfig();
            }
        }

        private void cbPluginName_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveConfig();
        }

    }
}
