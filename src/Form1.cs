/*
 * Runs a one-click hardening pass on a Windows machine and logs each step into the rich text box.
 * On form load, getInfo logs OS, IE, user name, IP/MAC, CPU, memory and disk details, and stores
 * the user name in strSystemUserName, which later steps need, so loading must happen before the
 * button is clicked. The Start button asks for confirmation, then applies registry, netsh, secedit
 * and wmic changes, checks running processes and listening ports, writes a startup program and
 * offers a restart. Most external commands are launched with Process.Start and are not awaited.
 * RichTextBoxExtension supplies the coloured section headings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Management;
using System.Resources;
using System.Net.NetworkInformation;
using System.Net;
using Microsoft.VisualBasic;

namespace 运维初始化工具
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Filled by GetIP with the matching adapter's address and MAC; an empty string means no
        /// adapter matched.
        /// </summary>
        String stringMAC = "";
        String stringIP = "";
        /// <summary>
        /// Set in getInfo from Environment.UserName and read by pwd90DaysExpire, changePwdNextLogon
        /// and checkUsrName; it is null until the form has loaded.
        /// </summary>
        private String strSystemUserName;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs every step in a fixed order under blue headings; pressing Cancel on the first
        /// dialog returns before anything is changed.
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("执行安全初始化一键工具后需要立即重启计算机，请确定已保存好当前处理的文档、网页等重要信息，点击确定以继续执行软件，点击取消中止执行。", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (result != DialogResult.OK)
            {
                return;
            }
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("完成系统杂项设置：", Color.Blue, true);
            //禁用可移动磁盘自动运行
            disableAutoRun();
            //禁用无线网卡
            disableWifi();
            //修改远程桌面端口
            modifyMstscPort();
            //自动锁屏
            autoLockScreen();
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("检测是否运行公司不允许的软件(如TeamViewer、向日葵等)：", Color.Blue, true);
            //检测禁行远程桌面软件
            detectForbiddenSoft();
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("检测关键禁行端口使用情况(如Web服务80端口、FTP21端口)：", Color.Blue, true);
            //检测禁止端口是否被占用
            detectForbiddenPort();
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("设置自动关机：", Color.Blue, true);
            //释放自动关机小工具
            autoPoweroff();
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("检测杀毒软件安装情况：", Color.Blue, true);
            //检查杀毒软件
            detectAntiVirusSoft();
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("设置用户账户相关操作：", Color.Blue, true);
            //禁用弱密码
            disableWeakPwd();
            //密码90天过期
            pwd90DaysExpire();
            txtBox.AppendTextColorful("强烈建议您立即修改当前密码！", Color.Blue, true);
            //检测用户名
            checkUsrName();
            txtBox.AppendText("\n");
            txtBox.AppendTextColorful("执行完成！", Color.Red);
            // Disabled so the steps cannot be run a second time before the restart.
            buttonStart.Enabled = false;
            DialogResult result1 = MessageBox.Show("全部执行完成，操作系统需要重新启动，点击确定立即重启", "重新启动", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if (result1 == DialogResult.OK)
            { 
                // Restarts Windows after a one-second delay.
                Process.Start("shutdown", "-r -t 1");
            }
        }
        /// <summary>
        /// Scans lowercased process names for fixed substrings; the first match logs its product
        /// and ends the scan, so at most one product is reported, and the warning appears only when
        /// no process matched.
        /// </summary>
        private void detectAntiVirusSoft()
        {
            bool flag = false;
            List<Process> list = Process.GetProcesses().ToList();
            foreach (var item in list)
            {
                // This is a substring test, so any process whose name contains "360" counts.
                if (item.ProcessName.ToLower().IndexOf("360") != -1)
                {
                    flag = true;
                    txtBox.AppendText("---检测到您已安装360安全软件\n");
                    break;
                }
                if (item.ProcessName.ToLower().IndexOf("qqpcrtp") != -1)
                {
                    flag = true;
                    txtBox.AppendText("---检测到您已安装QQ电脑管家安全软件\n");
                    break;
                }
                if (item.ProcessName.ToLower().IndexOf("avp") != -1)
                {
                    flag = true;
                    txtBox.AppendText("---检测到您已安装卡巴斯基杀毒软件\n");
                    break;
                }
                if (item.ProcessName.ToLower().IndexOf("egui") != -1)
                {
                    flag = true;
                    txtBox.AppendText("---检测到您已安装ESET杀毒软件\n");
                    break;
                }
            }
            if (!flag)
            {
                txtBox.AppendText("---没有检测您安装了杀毒软件，请立即下载安装保持系统安全！\n");
            }
        }
        //修改远程桌面端口65001
        private void modifyMstscPort()
        {
            // Writes the same port to both RDP listener keys under HKLM, opened writable, so
            // administrator rights are needed; OpenSubKey returns null if a key is absent.
            txtBox.AppendText("---更改远程桌面端口为公司指定值：");
            RegistryKey localMachine1 = Registry.LocalMachine;
            RegistryKey setup1 = localMachine1.OpenSubKey(@"System\CurrentControlSet\Control\Terminal Server\Wds\rdpwd\Tds\tcp", true);
            // With DWord kind the string "65001" is stored as the number 65001.
            setup1.SetValue("PortNumber", "65001", RegistryValueKind.DWord);
            RegistryKey localMachine2 = Registry.LocalMachine;
            RegistryKey setup2 = localMachine2.OpenSubKey(@"System\CurrentControlSet\Control\Terminal Server\WinStations\RDP-tcp", true);
            setup2.SetValue("PortNumber", "65001", RegistryValueKind.DWord);
            txtBox.AppendText("成功\n");
        }
        //任何人下次登录都必须修改密码
        private void changePwdNextLogon()
        {
            // Launches net user with /logonpasswordchg:yes for the name read in getInfo; the
            // status text is written without waiting for net to finish.
            txtBox.AppendText("---设置下次登录时需要修改密码：");
            string strCmd = "user " + strSystemUserName + " /logonpasswordchg:yes";
            Process.Start("net", strCmd);
            txtBox.AppendText("成功\n");
        }
        //检测禁行远程桌面软件TeamViewer
        private void detectForbiddenSoft()
        {
            // Every matching process raises its own modal box and the loop has no break, so a
            // program with several processes warns several times; only the final line goes to the
            // log.
            List<Process> list = Process.GetProcesses().ToList();
            foreach (var item in list)
            {
                if (item.ProcessName.ToLower().IndexOf("teamviewer") != -1)
                {
                    MessageBox.Show("检测到TeamViewer远程桌面软件，请立即关闭！");
                }
                if (item.ProcessName.ToLower().IndexOf("anydesk") != -1)
                {
                    MessageBox.Show("检测到AnyDesk远程桌面软件，请立即关闭！");
                }
                if (item.ProcessName.ToLower().IndexOf("oray") != -1)
                {
                    MessageBox.Show("检测到向日葵远程桌面软件，请立即关闭！");
                }
            }
            txtBox.AppendText("---检测完成\n");
        }
        //检测禁止端口是否被占用
        private void detectForbiddenPort()
        {
            // Loads the "baojing" stream from Resource1 once and shares it between both alerts.
            ResourceManager resourceManager = new ResourceManager("运维初始化工具.Resource1", System.Reflection.Assembly.GetExecutingAssembly());
            UnmanagedMemoryStream rs = resourceManager.GetStream("baojing");
            if (PortInUse(80))
            {
                System.Media.SoundPlayer player = new System.Media.SoundPlayer(rs);
                // Play is asynchronous, so the sound runs while the modal warning is shown.
                player.Play();
                MessageBox.Show("检测到您已运行HTTP服务器软件(Apache/Nginx/IIS等WEB服务器)，请立即关闭！");
            }
            if (PortInUse(21))
            {
                // Rewinds the shared stream, which the first player may have read to its end, so
                // the second alert plays it from the start.
                rs.Position = 0;
                System.Media.SoundPlayer player = new System.Media.SoundPlayer(rs);
                player.Play();
                MessageBox.Show("检测到您已运行FTP服务器软件(Serv-U等软件)，请立即关闭！");
            }
            txtBox.AppendText("---检测完成\n");
        }
        //在使用前调用系统引用：using System.Net.NetworkInformation; using System.Net;
        public static bool PortInUse(int port)
        {
            bool inUse = false;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();//获取所有监听中的TCP终结点

            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        private void autoPoweroff()
        {
            txtBox.AppendText("---释放自动关机工具并设置开机启动：");
            // Targets the all-users Startup folder, so the program starts at each user's logon;
            // writing there needs write access to that folder.
            string strAutoPoweroffPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) + "\\autopoweroff.exe";
            // An existing file is left untouched, so the embedded copy never replaces it.
            if (File.Exists(strAutoPoweroffPath))
            {
                txtBox.AppendText("自动关机工具已存在\n");
                return;
            }

            ResourceManager resourceManager = new ResourceManager("运维初始化工具.Resource1", System.Reflection.Assembly.GetExecutingAssembly());
            // The embedded "autopoweroff" resource is a byte array written out as is.
            byte[] bytepoweroff = (byte[])resourceManager.GetObject("autopoweroff");
            File.WriteAllBytes(strAutoPoweroffPath, bytepoweroff);
            txtBox.AppendText("释放成功\n");
            
        }
        //禁用无线网卡
        private void disableWifi()
        {
            txtBox.AppendText("---禁用无线网卡：");
            // Each call disables one fixed connection name; a name not present on this machine
            // makes only that netsh process fail, and no result is checked here.
            Process.Start("netsh.exe", "interface set interface \"无线网络连接\" disabled");
            Process.Start("netsh.exe", "interface set interface \"无线网络连接 2\" disabled");
            Process.Start("netsh.exe", "interface set interface \"无线网络连接 3\" disabled");
            Process.Start("netsh.exe", "interface set interface \"无线网络连接 4\" disabled");
            Process.Start("netsh.exe", "interface set interface \"无线网络连接 5\" disabled");
            Process.Start("netsh.exe", "interface set interface \"WLAN\" disabled");
            txtBox.AppendText("成功\n");
        }

        //禁用操作系统弱密码
        private void disableWeakPwd()
        {
            txtBox.AppendText("---禁用操作系统弱密码：");
            // This is the secedit security template: [System Access] sets a minimum password
            // length of 8 and turns on complexity.
            string[] infContent = new string[] {
                     "[version]",
                     "signature=\"$CHICAGO$\"",
                     "[System Access]",
                     "MinimumPasswordLength = 8",
                     "PasswordComplexity = 1"
                };
            string infPath = @"c:\telvoviotmpgp.inf";
            // Removes any template left from an earlier run before writing the new one.
            if (System.IO.File.Exists(infPath))
            {
                System.IO.File.Delete(infPath);
            }
            System.IO.File.WriteAllLines(infPath, infContent);
            // Applies the template through the c:\telvoviotmpgp.sdb database; the INF and SDB
            // files stay on disk afterwards.
            Process.Start("secedit.exe", @"/configure /db c:\telvoviotmpgp.sdb /cfg c:\telvoviotmpgp.inf /quiet");
            txtBox.AppendText("成功\n");

        }
        // 关闭可移动驱动器的自动运行
        private void disableAutoRun()
        {
            txtBox.AppendText("---禁用可移动设备的自动运行：");
            RegistryKey currentUser = Registry.CurrentUser;
            // Writes to HKCU, so only the user running the tool is affected, and the
            // Policies\Explorer key must already exist; 255 sets every bit of the drive-type mask,
            // so AutoRun is off for all drive types.
            RegistryKey setup = currentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", true);
            setup.SetValue("NoDriveTypeAutoRun", "255", RegistryValueKind.DWord);
            txtBox.AppendText("成功\n");
        }
        //设置密码90天不修改自动失效
        private void pwd90DaysExpire()
        {
            txtBox.AppendText("---系统密码90天后自动过期：");
            // Turns on password expiry for the account through wmic; the length of the period
            // comes from the system's maximum password age, which nothing here sets.
            Process.Start("wmic.exe", "UserAccount where \"Name='" + strSystemUserName + "'\" set PasswordExpires=True");
            txtBox.AppendText("成功\n");
        }
        //设置系统时间大屏幕运行自动锁屏
        private void autoLockScreen()
        {
            RegistryKey currentUser = Registry.CurrentUser;
            // These screen saver values are REG_SZ strings in the current user's hive, so they
            // apply to this user only.
            RegistryKey setup = currentUser.OpenSubKey(@"Control Panel\Desktop", true);
            //启用屏保
            setup.SetValue("ScreenSaveActive", "1", RegistryValueKind.String);
            //启用屏保锁定
            setup.SetValue("ScreenSaverIsSecure", "1", RegistryValueKind.String);
            //空闲300秒后启用屏保
            setup.SetValue("ScreenSaveTimeOut", "300", RegistryValueKind.String);
            //设置屏保程序
            setup.SetValue("SCRNSAVE.EXE", @"C:\windows\system32\scrnsave.scr", RegistryValueKind.String);
            txtBox.AppendText("---设置系统空闲5分钟自动锁屏：成功\n");
        }

        /// <summary>
        /// Logs environment details at load time. It also sets strSystemUserName, which the Start
        /// steps depend on, and then calls GetIP, GetCPU, GetMemory and GetDiskModel in turn.
        /// </summary>
        private void getInfo()
        {
            Version osVersion = System.Environment.OSVersion.Version;
            string osString="";
            // Maps the Major.Minor pair of OSVersion to a name; only 5.1, 6.0, 6.1 and 6.2 are
            // listed, and any other pair logs 未知.
            if (osVersion.Major == 5 && osVersion.Minor == 1)
            {
                osString = "Windows XP";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 0)
            {
                osString = "Windows Vista";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 1)
            {
                osString = "Windows 7";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 2)
            {
                osString = "Windows 10";
            }
            else
            {
                osString = "未知";
            }
            txtBox.AppendText("---当前操作系统版本：" + osString+"，");
            if (osString != null)
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
            RegistryKey localmachine = Registry.LocalMachine;
            RegistryKey setup = localmachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
            string ieversion = setup.GetValue("Version").ToString().Trim();
            int ieInt = 0;
            // A first character from 6 to 8 is the version itself, and '9' sends the lookup to
            // svcVersion; any other first character leaves ieInt at 0. For example, Version
            // "8.0.7601" gives 8.
            if (ieversion[0] <= '8' && ieversion[0] >= '6')
            {
                ieInt = ieversion[0] - '0';
            }
            else if (ieversion[0] == '9')
            {
                localmachine = Registry.LocalMachine;
                setup = localmachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
                string ieversion1 = setup.GetValue("svcVersion").ToString().Trim();
                // A leading '1' followed by a digit is parsed as two digits, so svcVersion
                // "11.0.9600" gives 11; otherwise the first digit alone is used, so "9.0" gives 9.
                if (ieversion1[0] == '1' && isNumber(ieversion1[1]))
                {
                    ieInt = int.Parse(ieversion1.Substring(0, 2));
                }
                else
                {
                    ieInt = ieversion1[0] - '0';
                }
            }
            txtBox.AppendText("---当前IE浏览器版本：" + ieInt.ToString() + "，");
            if (ieversion != null)
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
            strSystemUserName = System.Environment.UserName;
            txtBox.AppendText("---当前系统用户名：" + strSystemUserName + "，");
            if (strSystemUserName != null)
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
            GetIP();
            GetCPU();
            GetMemory();
            GetDiskModel();
        }
        private bool isNumber(char c)
        {
            if (c >= '0' && c <= '9')
                return true;
            else return false;
        }
        //检查用戶名
        private void checkUsrName()
        {
            // This is an exact, case-sensitive match, so any other name, including
            // "administrator", is logged as compliant.
            if (strSystemUserName == "Administrator")
            {
                Random rd = new Random();
                // Next's upper bound is exclusive, so the suggested default runs from admin1000 to
                // admin9998.
                int i = rd.Next(1000, 9999);
                string strNameAuto = "admin" + i.ToString();
                var newUserName = Interaction.InputBox("检测到您的用户账户名为默认的Administrator，必须修改。请输入新用户名，建议使用您的姓名拼音缩写作为用户名：", "修改用户名", strNameAuto, -1, -1);
                // Quotes are stripped so the name cannot close the quoted wmic argument; Cancel
                // returns an empty string and is handled like an empty entry.
                newUserName = (newUserName ?? "").Replace("\"", "");
                if (newUserName == "")
                {
                    txtBox.AppendText("---未输入新用户名，默认的Administrator用户名未修改，请手动修改！\n");
                    return;
                }
                // Sets FullName first and then renames the account; neither wmic process is
                // awaited, and strSystemUserName keeps the old name.
                Process.Start("wmic.exe", "USERACCOUNT where name=\"" + strSystemUserName + "\" set FullName=\"" + newUserName+"\"");
                Process.Start("wmic.exe", "USERACCOUNT where name=\"" + strSystemUserName + "\" call Rename \"" + newUserName + "\"");
            }
            else
            {
                txtBox.AppendText("---系统用户名符合规则\n");
            }

        }
        //获取ip
        private void GetIP()
        {
            // Takes the first IP-enabled adapter whose first address begins with "134" and records
            // that address and its MAC; if none matches, both fields stay empty and failure is
            // logged.
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["IPEnabled"] == true)
                {
                    var ipAddr = (string[])mo.Properties["IPAddress"].Value;
                    if (ipAddr.Length > 0 && ipAddr[0].IndexOf("134") == 0)
                    {
                        stringIP = ipAddr[0];
                        stringMAC = mo["MACAddress"].ToString();
                        break;
                    }
                }
            }
            txtBox.AppendText("---IP地址：" + stringIP + "，");
            if (stringIP != "")
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
            txtBox.AppendText("---网卡MAC地址：" + stringMAC + "，");
            if (stringMAC != "")
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
        }

        //获取CPU
        private void GetCPU()
        {
            string strCpu = "";
            ManagementObjectSearcher cpu = new ManagementObjectSearcher("Select * from Win32_Processor");
            {
                // With several processors, the loop leaves the name of the last one enumerated.
                foreach (ManagementObject mo in cpu.Get())
                {
                    strCpu = mo["Name"].ToString();
                }
                cpu.Dispose();
            }
            txtBox.AppendText("---CPU型号：" + strCpu + "，");
            if (stringMAC != null)
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
        }

        //获取内存大小
        private void GetMemory()
        {
            string strMemory = "";
            ManagementClass mc = new ManagementClass("Win32_PhysicalMemory");
            ManagementObjectCollection moc = mc.GetInstances();
            double capacity = 0;
            int i = 0;
            foreach (ManagementObject mo in moc)
            {
                i++;
                // Bytes are divided by 1024 in integer math, then by 1024.0, rounded to one
                // decimal for each module and summed. For example, two 8589934592-byte modules
                // give 8192 + 8192 = 16384, logged as "16384M".
                capacity += Math.Round(long.Parse(mo.Properties["Capacity"].Value.ToString()) / 1024 / 1024.0, 1);
            }
            moc.Dispose();
            mc.Dispose();
            strMemory = capacity.ToString() + "M";
            txtBox.AppendText("---内存大小：" + strMemory + "，");
            if (strMemory != null && strMemory != "M")
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
        }
        //获取磁盘型号
        private void GetDiskModel()
        {
            string strDiskModel = null;
            ManagementClass diskClass = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection diskCollection = diskClass.GetInstances();
            // Only the first Win32_DiskDrive instance in enumeration order is read; with none,
            // strDiskModel stays null and failure is logged.
            foreach (ManagementObject diskObject in diskCollection)
            {
                strDiskModel = diskObject.Properties["Model"].Value as string;
                break;
            }
            txtBox.AppendText("---主硬盘型号：" + strDiskModel + "，");
            if (strDiskModel != null)
            {
                txtBox.AppendText("获取成功\n");
            }
            else
            {
                txtBox.AppendText("获取失败\n");
            }
        }

        /// <summary>
        /// Runs once at form load, so the info block and strSystemUserName are ready before Start
        /// can be clicked.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            txtBox.AppendTextColorful("检测当前系统环境版本：", Color.Blue, true);
            getInfo();
        }
    }
    public static class RichTextBoxExtension
    {
        /// <summary>
        /// The selection colours are set before appending so the new text takes them, then reset to
        /// the box's own colours so later plain AppendText calls are not tinted. NewLine adds \r\n,
        /// and the default background is Color.Empty.
        /// </summary>
        public static void AppendTextColorful(this RichTextBox box, string text, Color c, bool NewLine = false, Color background = default(Color))
        {
            if (NewLine)
                text += "\r\n";
            box.SelectionColor = c;
            box.SelectionBackColor = background;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
            box.SelectionBackColor = box.BackColor;
        }
    }
}
