/*
 * Reads and writes a serial-connected device's network target (host, port, report interval in
 * minutes) and its user/password pair by sending text commands that end in CR LF. Each reply is
 * matched to the oldest entry in a queue of command codes. The Get and Set buttons write a
 * command, append its code to codeList, disable all four buttons and start a 2-second timer.
 * Serial_DataReceived joins incoming chunks until one ends with LF, and dealReceiveData then takes
 * the oldest code, parses the reply by that code and updates the controls through Invoke. If the
 * timer ticks first, Timer1_Tick drops that code as lost. The buttons come back once the queue is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FENDARIA
{
    public class Form6 : Form
    {
        // 串口对象
        SerialManager serial;
        // 计时器
        Timer timer1;
        //接收字节数组
        byte[] receiveData = new byte[255];
        //已收到数据
        Int32 receiveCount = 0;
        //指令队列
        List<string> codeList = new List<string>();

        // 缓存 新IP & 端口
        string ipAddr = string.Empty;
        string portNum = string.Empty;

        /// <summary>
        /// Last user name and password read from or sent to the device, used the same way as ipAddr
        /// and portNum.
        /// </summary>
        string userName = string.Empty;
        string password = string.Empty;

        /// <summary>
        /// Last interval read or sent, compared with the truncated IntervalTime value in SetInfo.
        /// </summary>
        int intervalTime = 0;


        public Form6(SerialManager serial)
        {
            // InitializeComponent must come first, because ApplyLanguageToForm works on the
            // controls that it creates.
            InitializeComponent();
            InitializeLanguage();
            this.serial = serial;
            // These handlers are removed again in Form6_FormClosing with the same method groups,
            // so a closed form no longer receives data from the shared SerialManager.
            serial.DataReceived += new Action<byte[]>(Serial_DataReceived);
            serial.PortStatusChanged += new Action<bool>(Serial_PortStatusChanged);
        }

        /// <summary>
        /// 串口状态变化
        /// </summary>
        /// <param name="isOpen"></param>
        private void Serial_PortStatusChanged(bool isOpen)
        {
            // Only a close is handled: all four buttons are disabled on the UI thread, and nothing
            // here enables them again when the port reopens.
            if (!isOpen)
            {
                this?.Invoke(new Action(() =>
                {
                    Set4GInfoButton.Enabled = false;
                    buttonGet.Enabled = false;
                    SetUserInfoButton.Enabled = false;
                    buttonGet1.Enabled = false;
                }));
            }
        }

        // 初始化语言设置
        private void InitializeLanguage()
        {
            // The current thread's UI culture name picks the language applied to the form's texts.
            string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            LanguageManager.SetLanguage(culture);
            LanguageManager.ApplyLanguageToForm(this);
        }

        /// <summary>
        /// timer1 is created only when the port is open at load. Otherwise it stays null, and the
        /// timer1?. calls elsewhere skip it.
        /// </summary>
        private void Form6_Load(object sender, EventArgs e)
        {
            // 串口未打开
            if (!serial.IsOpen)
            {
                //提示串口被关闭
                MessageBox.Show(LanguageManager.GetString("Message_PortColse"));
                Set4GInfoButton.Enabled = false;
                buttonGet.Enabled = false;
                SetUserInfoButton.Enabled = false;
                buttonGet1.Enabled = false;
            }
            else
            {
                //初始化计时器
                timer1 = new Timer() { Interval = 2 * 1000, Enabled = false };
                // The 2000 ms interval is the reply timeout. The timer is created disabled and
                // started by the send methods, and a tick means the oldest pending command got no
                // complete reply in time.
                timer1.Tick += Timer1_Tick;
            }
        }

        /// <summary>
        /// 获取版本信息按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonGet_Click(object sender, EventArgs e)
        {
            // The user must confirm before the read command is written.
            if (MessageBox.Show(LanguageManager.GetString("Message_SureOneCon"), LanguageManager.GetString("Message_Notice"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Serial_GetDeviceInfo(1);
            }
        }
        private void buttonGet1_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LanguageManager.GetString("Message_SureOneCon"), LanguageManager.GetString("Message_Notice"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Serial_GetDeviceInfo(2);
            }
        }

        /// <summary>
        /// 获取4G信息
        /// </summary>
        private void Serial_GetDeviceInfo(int type)
        {
            // The buttons are disabled before writing, so no second command can be queued from the
            // UI while this one waits. With a type other than 1 or 2 nothing is sent, and the next
            // tick finds the queue empty and enables the buttons again.
            Set4GInfoButton.Enabled = false;
            buttonGet.Enabled = false;
            SetUserInfoButton.Enabled = false;
            buttonGet1.Enabled = false;

            if (type == 1)
            {
                // The command text gets CR LF appended, so the device receives a complete line.
                var data = AddEnter(Encoding.UTF8.GetBytes("get dst=?"));
                serial.Port.Write(data, 0, data.Length);
                Console.WriteLine("发送post");
            

                //  将指令码加入队列
                codeList.Add("getport");
            }
            else if (type == 2)
            {
                var data = AddEnter(Encoding.UTF8.GetBytes("get user="));
                serial.Port.Write(data, 0, data.Length);
                Console.WriteLine("发送user");

                //  将指令码加入队列
                codeList.Add("getuser");
            }
           
            //// 计时器开始计时
            timer1?.Start();
        }

        /// <summary>
        /// 串口数据接收
        /// </summary>
        /// <param name="obj"></param>
        private void Serial_DataReceived(byte[] bytes)
        {
            // Data arriving while no command is pending is dropped, and bytes already buffered
            // stay in receiveData for the next reply.
            if (codeList.Count == 0) return;

            Console.WriteLine(BitConverter.ToString(bytes));

            //受到的数据组合，假如1次没有收全
            if (bytes[bytes.Length - 1] != 0x0a)
            {
                // A chunk that does not end in LF (0x0A) is part of a reply and is appended. For
                // example, with 250 bytes held and a 10-byte chunk, the buffer grows to 260 before
                // the copy.
                if (receiveCount + bytes.Length > receiveData.Length)
                    Array.Resize(ref receiveData, receiveCount + bytes.Length);
                Array.Copy(bytes, 0, receiveData, receiveCount, bytes.Length);
                receiveCount += bytes.Length;
            }
            else
            {
                // A chunk ending in LF completes the reply. For example, 12 buffered bytes plus an
                // 8-byte chunk give a 20-byte totalData, and then the buffer is reset for the next
                // reply.
                byte[] totalData = new byte[receiveCount + bytes.Length];
                Array.Copy(receiveData, 0, totalData, 0, receiveCount);
                Array.Copy(bytes, 0, totalData, receiveCount, bytes.Length);
                receiveCount = 0;
                receiveData = new byte[255];

                //收到的完整数据
                if (this != null && !this.IsDisposed)
                {
                    // dealReceiveData marshals every control access itself through Invoke, so it
                    // does not need the UI thread.
                    dealReceiveData(totalData);
                }
            }
        }

        /// <summary>
        ///  处理
        /// </summary>
        private void dealReceiveData(byte[] bytes)
        {
            // The timeout is stopped before the reply is handled. It is started again below only
            // if more commands are still waiting.
            this?.Invoke(new MethodInvoker(() =>
            {
                timer1?.Stop();
            }));

            //获取发送指令. A reply whose command the timeout tick has already dropped is ignored.
            string order = TakeOldestCommand();
            if (order == null) return;
            Console.WriteLine(order + "收到回复" + $"{DateTime.Now: HH: mm: ss.fff}");

            //指令列表
            if (codeList.Count > 0)
            {
                // Restarting gives the next pending command its own 2-second window.
                this?.Invoke(new MethodInvoker(() =>
                {
                    timer1?.Start();
                }));
            }

            //接受数据
            string sourStr = Encoding.UTF8.GetString(bytes);

            if (string.IsNullOrEmpty(sourStr)) return;

            Console.WriteLine("接收数据：" + sourStr);

            //判断
            switch (order)
            {
                //平台和端口号
                case "getport":

                    if (!TextIPUrl.IsDisposed && !TextPortNum.IsDisposed && !IntervalTime.IsDisposed)
                    {
                        string[] datasIp = sourStr.Split(',');

                        // With fewer than four fields, the boxes show "Err", the interval shows 0,
                        // and the cached values are left unchanged.
                        if (datasIp.Length < 4)
                        {
                            TextIPUrl?.Invoke(new Action(() =>
                            {
                                TextIPUrl.Text = "Err";
                            }));

                            TextPortNum?.Invoke(new Action(() =>
                            {
                                TextPortNum.Text = "Err";
                            }));

                            IntervalTime?.Invoke(new Action(() =>
                            {
                                IntervalTime.Value = 0;
                            }));
                        }
                        else
                        {
                            TextIPUrl?.Invoke(new Action(() =>
                            {
                                TextIPUrl.Text = datasIp[1];
                            }));

                            TextPortNum?.Invoke(new Action(() =>
                            {
                                TextPortNum.Text = datasIp[2];
                            }));

                            IntervalTime?.Invoke(new Action(() =>
                            {
                                IntervalTime.Value = Convert.ToInt32(datasIp[3]);
                            }));

                            // The caches change only on a full reply, so SetInfo later compares
                            // the boxes against what the device reported.
                            ipAddr = datasIp[1];
                            portNum = datasIp[2];
                            intervalTime = Convert.ToInt32(datasIp[3]);
                        }
                    }
                    break;

                case "getuser":

                    if (!TextUserName.IsDisposed && !TextPassword.IsDisposed)
                    {
                        // The reply is split on double quotes. U:"abc",P:"xyz" gives U:, abc, ,P:,
                        // xyz and an empty tail, so index 1 is the user and index 3 the password.
                        string[] datasUser = sourStr.Split('"');

                        // Two or three pieces (one or two quotes) count as an error. No quote at
                        // all puts the whole reply text, line ending included, in the user box
                        // with an empty password. Four or more pieces use indices 1 and 3.
                        if (datasUser.Length < 4 && datasUser.Length > 1)
                        {
                            TextUserName?.Invoke(new Action(() =>
                            {
                                TextUserName.Text = "Err";
                            }));

                            TextPassword?.Invoke(new Action(() =>
                            {
                                TextPassword.Text = "Err";
                            }));
                        }
                        else if (datasUser.Length == 1)
                        {
                            TextUserName?.Invoke(new Action(() =>
                            {
                                TextUserName.Text = datasUser[0];
                            }));

                            TextPassword?.Invoke(new Action(() =>
                            {
                                TextPassword.Text = "";
                            }));

                            userName = datasUser[0];
                            password = "";
                        }
                        else
                        {
                            TextUserName?.Invoke(new Action(() =>
                            {
                                TextUserName.Text = datasUser[1];
                            }));

                            TextPassword?.Invoke(new Action(() =>
                            {
                                TextPassword.Text = datasUser[3];
                            }));

                            userName = datasUser[1];
                            password = datasUser[3];
                        }
                    }
                    break;

                case "setport":
                    this.Invoke(new Action(() =>
                    {
                        // A set reply is shown as a 3-second non-blocking message, with each run
                        // of line-break characters replaced by a period, so "OK\r\n" shows as
                        // "OK.".
                        Utils.ShowNonBlockingMessage(Regex.Replace(sourStr, @"[\r\n\u2028\u2029]+", ".") , 3000);
                    }));
                    break;

                case "setUser":
                    this.Invoke(new Action(() =>
                    {
                        Utils.ShowNonBlockingMessage(Regex.Replace(sourStr, @"[\r\n\u2028\u2029]+", "."), 3000);
                    }));
                    break;
            }

            //处理最后1条数据
            if (codeList.Count == 0)
            {
                // The buttons are enabled again only once no command is pending.
                if (this != null && !this.IsDisposed)
                {
                    this.Invoke(new Action(() =>
                    {
                        buttonGet.Enabled = true;
                        Set4GInfoButton.Enabled = true;
                        buttonGet1.Enabled = true;
                        SetUserInfoButton.Enabled = true;
                    }));
                }
            }
            Console.WriteLine("codeList.Count：" + codeList.Count.ToString());
        }


        #region 设置4G参数
        /// <summary>
        /// 设置4G参数
        /// </summary>
        /// <param name="type"></param>
        private void SetInfo(int type)
        {
            // Type 1 writes host, port and interval, and type 2 writes user and password. Each
            // write happens only when the values differ from the cache. The cache is set to the
            // sent values at once, before any reply, and a timed-out set later re-reads the
            // device.
            if (type == 1)
            {
                //先判断输入框是否为空
                if (TextIPUrl.Text.Trim().Length == 0 || TextPortNum.Text.Trim().Length == 0)
                {
                    MessageBox.Show(LanguageManager.GetString("Message_inputIsNone"));
                    return;
                }
                // The NumericUpDown value is truncated to a whole number, so 30.7 becomes 30.
                ushort value = Convert.ToUInt16(decimal.Truncate(IntervalTime.Value));

                if (TextIPUrl.Text != ipAddr || TextPortNum.Text != portNum || value != intervalTime)
                {
                    Set4GInfoButton.Enabled = false;
                    buttonGet.Enabled = false;
                    SetUserInfoButton.Enabled = false;
                    buttonGet1.Enabled = false;

                    var str = "dst=86-99," + TextIPUrl.Text.Trim() + "," + TextPortNum.Text.Trim() + "," + value;
                    var data = AddEnter(Encoding.UTF8.GetBytes(str));
                    Console.WriteLine("设置IP和间隔:" + BitConverter.ToString(data));
                    serial.Port.Write(data, 0, data.Length);
                    codeList.Add("setport");

                    ipAddr = TextIPUrl.Text;
                    portNum = TextPortNum.Text;
                    intervalTime = value;
                }
            }
            else if (type == 2)
            {
                //账户和密码检查
                if (TextUserName.Text.Trim().Length > 13 || TextUserName.Text.Trim().Length == 0)
                {
                    MessageBox.Show(LanguageManager.GetString("Message_userCount"));
                    return;
                }

                if (TextPassword.Text.Trim().Length > 15 || TextPassword.Text.Trim().Length == 0)
                {
                    MessageBox.Show(LanguageManager.GetString("Message_passCount"));
                    return;
                }

                //和原始数据比较
                if (TextUserName.Text != userName || TextPassword.Text != password)
                {
                    Set4GInfoButton.Enabled = false;
                    buttonGet.Enabled = false;
                    SetUserInfoButton.Enabled = false;
                    buttonGet1.Enabled = false;

                    // Both values are sent in double quotes. For example, user ab and password cd
                    // give User/Pwd:"ab","Pwd":"cd".
                    var str = "User/Pwd:\"" + TextUserName.Text.Trim() + "\",\"Pwd\":\"" + TextPassword.Text.Trim() + "\"";
                    var data = AddEnter(Encoding.UTF8.GetBytes(str));
                    serial.Port.Write(data, 0, data.Length);
                    codeList.Add("setUser");
                    userName = TextUserName.Text.Trim();
                    password = TextPassword.Text.Trim();
                    Console.WriteLine("设置账户:" + userName);
                }
            }

            // The timer starts even when nothing was queued. Its next tick then finds the queue
            // empty and enables the buttons again.
            timer1.Start();

            //没有任何更改
            if (codeList.Count == 0)
                MessageBox.Show(LanguageManager.GetString("Message_NoChange"));
        }

        /// <summary>
        /// SET按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Set4GInfoButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LanguageManager.GetString("Message_SureOneCon"), LanguageManager.GetString("Message_Notice"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                SetInfo(1);
            }
        }
        private void SetUserInfoButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LanguageManager.GetString("Message_SureOneCon"), LanguageManager.GetString("Message_Notice"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                SetInfo(2);
            }
        }


        //添加命令结束符
        private byte[] AddEnter(byte[] byteArray)
        {
            // Returns a new array two bytes longer that ends in CR (0x0D) and LF (0x0A), leaving
            // the input untouched. The 9 bytes of "get dst=?" become 11, and empty input gives
            // just CR LF.
            byte[] newArray = new byte[byteArray.Length + 2];
            Array.Copy(byteArray, 0, newArray, 0, byteArray.Length);
            newArray[newArray.Length - 2] = 0x0D;
            newArray[newArray.Length - 1] = 0x0A;

            return newArray;
        }
        #endregion


        /// <summary>
        /// Closing is cancelled while commands wait with the buttons disabled. Otherwise the timer
        /// is stopped, both serial events are unsubscribed, and the timer is disposed and set to
        /// null.
        /// </summary>
        private void Form6_FormClosing(object sender, FormClosingEventArgs e)
        {
            //仍在发送指令时
            if (codeList.Count > 0 && !Set4GInfoButton.Enabled)
            {
                e.Cancel = true;
            }
            else
            {
                timer1?.Stop();
                // DoEvents runs messages already queued, such as marshalled Invoke calls, before
                // the handlers are removed.
                Application.DoEvents();
                serial.DataReceived -= new Action<byte[]>(Serial_DataReceived);
                serial.PortStatusChanged -= new Action<bool>(Serial_PortStatusChanged);
                timer1?.Dispose();
                timer1 = null;
            }
        }

        /// <summary>
        /// Takes the oldest pending command, or null when none is left. The serial thread's reply
        /// handler and the UI thread's timeout tick both take from codeList, so under a lock.
        /// </summary>
        private string TakeOldestCommand()
        {
            lock (codeList)
            {
                if (codeList.Count == 0) return null;
                // With ["getport","setUser"] queued, this returns "getport" and leaves
                // ["setUser"].
                string order = codeList[0];
                codeList.RemoveAt(0);
                return order;
            }
        }

        /// <summary>
        /// 接收时钟
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            // A tick while a command is pending treats the oldest command as unanswered. A
            // timed-out get clears its boxes and sets the caches to null or 0, so a later Set
            // always sends.
            string order = TakeOldestCommand();
            if (order != null)
            {
                Console.WriteLine(order + "没收到");
                this.Invoke(new Action(() =>
                {
                    if (order == "getport")
                    {
                        TextIPUrl.Text = "";
                        TextPortNum.Text = "";
                        IntervalTime.Value = 0;
                        ipAddr = null;
                        portNum = null;
                        intervalTime = 0;
                        Utils.ShowNonBlockingMessage(LanguageManager.GetString("Message_TimeOut"), 3000);
                    }
                    else if (order == "getuser")
                    {
                        TextUserName.Text = "";
                        TextPassword.Text = "";
                        userName = null;
                        password = null;
                        Utils.ShowNonBlockingMessage(LanguageManager.GetString("Message_TimeOut"), 3000);
                    }
                }));

                // Only when the last pending command has timed out does the tick stop the timer,
                // enable the buttons again and, for a set command, report failure and re-read.
                if (codeList.Count == 0)
                {
                    timer1.Stop();

                    if (this != null && !this.IsDisposed)
                    {
                        this.Invoke(new Action(() =>
                        {
                            buttonGet.Enabled = true;
                            Set4GInfoButton.Enabled = true;
                            buttonGet1.Enabled = true;
                            SetUserInfoButton.Enabled = true;
                        }));
                    }

                    // "set" matches both "setport" and "setUser". Neither get code contains it.
                    if (order.Contains("set"))
                    {
                        if (this != null && !this.IsDisposed)
                        {
                            this.Invoke(new Action(() =>
                            {
                                Utils.ShowNonBlockingMessage(LanguageManager.GetString("Message_EditFail"), 3000);
                            }));
                        }

                        //修改失败，稍后重新获取
                        Timer timer = new Timer();
                        // A one-shot 10 ms timer runs the re-read after this tick returns. It
                        // calls Serial_GetDeviceInfo with 1 for setport or 2 for setUser, so the
                        // boxes and caches are refreshed from the device, and then it stops and
                        // disposes itself.
                        timer.Interval = 10;
                        timer.Tick += (s, et) =>
                        {
                            if (order == "setport")
                            {
                                Serial_GetDeviceInfo(1);
                            }
                            else if (order == "setUser")
                            {
                                Serial_GetDeviceInfo(2);
                            }
                            timer.Stop();
                            timer.Dispose();
                        };
                        timer.Start();
                    }
                }
            }
            else
            {
                // The tick found nothing pending, for example after SetInfo queued nothing, so it
                // stops and enables the buttons again.
                timer1.Stop();
                buttonGet.Enabled = true;
                Set4GInfoButton.Enabled = true;
                buttonGet1.Enabled = true;
                SetUserInfoButton.Enabled = true;
            }
        }

        private void ShowText_Click(object sender, EventArgs e)
        {
            // Toggles masking of the password box. The label shows "○" while the text is visible
            // and "—" while it is masked, matching the designer's initial masked state.
            if (TextPassword.UseSystemPasswordChar == true)
            {
                TextPassword.UseSystemPasswordChar = false;
                ShowText.Text = "○";
            }
            else if (TextPassword.UseSystemPasswordChar == false)
            {
                TextPassword.UseSystemPasswordChar = true;
                ShowText.Text = "—";
            }
        }

        #region Dispose()
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose, and base.Dispose always runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region 组件初始化

        private System.Windows.Forms.Label LabelTitle;
        private System.Windows.Forms.Button Set4GInfoButton;
        private System.Windows.Forms.Label LabelIPUrl;  //IP
        private System.Windows.Forms.Label LabelPortNum;   //端口
        private System.Windows.Forms.Label LabelUser;
        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.Label LabelUpdateTime;
        private System.Windows.Forms.TextBox TextIPUrl;
        private System.Windows.Forms.TextBox TextPortNum;
        private System.Windows.Forms.TextBox TextUserName;
        private System.Windows.Forms.TextBox TextPassword;
        /// <summary>
        /// Interval in minutes. InitializeComponent sets Maximum to 2000 and keeps the default
        /// minimum of 0 with no decimals, so SetInfo's ushort conversion stays in range.
        /// </summary>
        private System.Windows.Forms.NumericUpDown IntervalTime;
        private System.Windows.Forms.Label LabelMinutes;
        private System.Windows.Forms.Panel Form6Center;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonGet;
        private System.Windows.Forms.Panel Form6Center1;
        private System.Windows.Forms.Button SetUserInfoButton;
        private System.Windows.Forms.Button buttonGet1;
        /// <summary>
        /// Clickable label that switches TextPassword between masked and plain text.
        /// </summary>
        private System.Windows.Forms.Label ShowText;

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            LabelTitle = new Label();
            Set4GInfoButton = new Button();
            LabelIPUrl = new Label();
            LabelPortNum = new Label();
            LabelUser = new Label();
            LabelPassword = new Label();
            LabelUpdateTime = new Label();
            TextIPUrl = new TextBox();
            TextPortNum = new TextBox();
            TextUserName = new TextBox();
            TextPassword = new TextBox();
            IntervalTime = new NumericUpDown();
            LabelMinutes = new Label();
            Form6Center = new Panel();
            buttonGet = new Button();
            label1 = new Label();
            Form6Center1 = new Panel();
            ShowText = new Label();
            SetUserInfoButton = new Button();
            buttonGet1 = new Button();
            ((System.ComponentModel.ISupportInitialize)IntervalTime).BeginInit();
            Form6Center.SuspendLayout();
            Form6Center1.SuspendLayout();
            SuspendLayout();
            // 
            // LabelTitle
            // 
            LabelTitle.Dock = DockStyle.Top;
            LabelTitle.Font = new Font("黑体", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 134);
            LabelTitle.Location = new Point(0, 0);
            LabelTitle.Name = "LabelTitle";
            LabelTitle.Size = new Size(572, 46);
            LabelTitle.TabIndex = 7;
            LabelTitle.Text = "4G 配 置";
            LabelTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // Set4GInfoButton
            // 
            Set4GInfoButton.BackColor = SystemColors.Info;
            Set4GInfoButton.Cursor = Cursors.Hand;
            Set4GInfoButton.Location = new Point(267, 143);
            Set4GInfoButton.Name = "Set4GInfoButton";
            Set4GInfoButton.Size = new Size(85, 29);
            Set4GInfoButton.TabIndex = 8;
            Set4GInfoButton.Text = "设置";
            Set4GInfoButton.UseVisualStyleBackColor = false;
            Set4GInfoButton.Click += Set4GInfoButton_Click;
            // 
            // LabelIPUrl
            // 
            LabelIPUrl.AutoSize = true;
            LabelIPUrl.Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            LabelIPUrl.Location = new Point(53, 18);
            LabelIPUrl.Margin = new Padding(4, 0, 4, 0);
            LabelIPUrl.Name = "LabelIPUrl";
            LabelIPUrl.Size = new Size(55, 16);
            LabelIPUrl.TabIndex = 1;
            LabelIPUrl.Text = "IP地址";
            // 
            // LabelPortNum
            // 
            LabelPortNum.AutoSize = true;
            LabelPortNum.Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            LabelPortNum.Location = new Point(53, 59);
            LabelPortNum.Margin = new Padding(4, 0, 4, 0);
            LabelPortNum.Name = "LabelPortNum";
            LabelPortNum.Size = new Size(55, 16);
            LabelPortNum.TabIndex = 2;
            LabelPortNum.Text = "端口号";
            // 
            // LabelUser
            // 
            LabelUser.AutoSize = true;
            LabelUser.Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            LabelUser.Location = new Point(53, 35);
            LabelUser.Margin = new Padding(4, 0, 4, 0);
            LabelUser.Name = "LabelUser";
            LabelUser.Size = new Size(55, 16);
            LabelUser.TabIndex = 3;
            LabelUser.Text = "用户名";
            // 
            // LabelPassword
            // 
            LabelPassword.AutoSize = true;
            LabelPassword.Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            LabelPassword.Location = new Point(53, 79);
            LabelPassword.Margin = new Padding(4, 0, 4, 0);
            LabelPassword.Name = "LabelPassword";
            LabelPassword.Size = new Size(47, 16);
            LabelPassword.TabIndex = 4;
            LabelPassword.Text = "密 码";
            // 
            // LabelUpdateTime
            // 
            LabelUpdateTime.AutoSize = true;
            LabelUpdateTime.Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            LabelUpdateTime.Location = new Point(53, 102);
            LabelUpdateTime.Margin = new Padding(4, 0, 4, 0);
            LabelUpdateTime.Name = "LabelUpdateTime";
            LabelUpdateTime.Size = new Size(151, 16);
            LabelUpdateTime.TabIndex = 5;
            LabelUpdateTime.Text = "上报间隔(上线时间)";
            // 
            // TextIPUrl
            // 
            TextIPUrl.BackColor = SystemColors.Window;
            TextIPUrl.Location = new Point(164, 15);
            TextIPUrl.Name = "TextIPUrl";
            TextIPUrl.Size = new Size(260, 26);
            TextIPUrl.TabIndex = 7;
            // 
            // TextPortNum
            // 
            TextPortNum.BackColor = SystemColors.Window;
            TextPortNum.Location = new Point(164, 56);
            TextPortNum.Name = "TextPortNum";
            TextPortNum.Size = new Size(260, 26);
            TextPortNum.TabIndex = 8;
            // 
            // TextUserName
            // 
            TextUserName.BackColor = SystemColors.Window;
            TextUserName.Location = new Point(164, 32);
            TextUserName.Name = "TextUserName";
            TextUserName.Size = new Size(260, 26);
            TextUserName.TabIndex = 9;
            // 
            // TextPassword
            // 
            TextPassword.BackColor = SystemColors.Window;
            TextPassword.Location = new Point(164, 76);
            TextPassword.Name = "TextPassword";
            TextPassword.Size = new Size(247, 26);
            TextPassword.TabIndex = 10;
            TextPassword.UseSystemPasswordChar = true;
            // 
            // IntervalTime
            // 
            IntervalTime.Location = new Point(227, 97);
            IntervalTime.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
            IntervalTime.Name = "IntervalTime";
            IntervalTime.Size = new Size(148, 26);
            IntervalTime.TabIndex = 11;
            // 
            // LabelMinutes
            // 
            LabelMinutes.AutoSize = true;
            LabelMinutes.Location = new Point(381, 102);
            LabelMinutes.Name = "LabelMinutes";
            LabelMinutes.Size = new Size(39, 16);
            LabelMinutes.TabIndex = 12;
            LabelMinutes.Text = "分钟";
            // 
            // Form6Center
            // 
            Form6Center.BackColor = SystemColors.Window;
            Form6Center.BorderStyle = BorderStyle.Fixed3D;
            Form6Center.Controls.Add(buttonGet);
            Form6Center.Controls.Add(LabelMinutes);
            Form6Center.Controls.Add(IntervalTime);
            Form6Center.Controls.Add(TextPortNum);
            Form6Center.Controls.Add(TextIPUrl);
            Form6Center.Controls.Add(LabelUpdateTime);
            Form6Center.Controls.Add(LabelPortNum);
            Form6Center.Controls.Add(Set4GInfoButton);
            Form6Center.Controls.Add(LabelIPUrl);
            Form6Center.Location = new Point(43, 87);
            Form6Center.Name = "Form6Center";
            Form6Center.Size = new Size(485, 192);
            Form6Center.TabIndex = 6;
            // 
            // buttonGet
            // 
            buttonGet.BackColor = SystemColors.ButtonFace;
            buttonGet.Cursor = Cursors.Hand;
            buttonGet.Location = new Point(140, 143);
            buttonGet.Name = "buttonGet";
            buttonGet.Size = new Size(80, 29);
            buttonGet.TabIndex = 13;
            buttonGet.Text = "获取";
            buttonGet.UseVisualStyleBackColor = false;
            buttonGet.Click += buttonGet_Click;
            // 
            // label1
            // 
            label1.ForeColor = Color.Brown;
            label1.Location = new Point(43, 53);
            label1.Name = "label1";
            label1.Size = new Size(485, 34);
            label1.TabIndex = 10;
            label1.Text = "注意：配置4G时请确保只连接一个设备，仅限4G版本";
            // 
            // Form6Center1
            // 
            Form6Center1.BackColor = SystemColors.Window;
            Form6Center1.BorderStyle = BorderStyle.Fixed3D;
            Form6Center1.Controls.Add(ShowText);
            Form6Center1.Controls.Add(SetUserInfoButton);
            Form6Center1.Controls.Add(buttonGet1);
            Form6Center1.Controls.Add(TextUserName);
            Form6Center1.Controls.Add(LabelPassword);
            Form6Center1.Controls.Add(LabelUser);
            Form6Center1.Controls.Add(TextPassword);
            Form6Center1.Location = new Point(43, 293);
            Form6Center1.Name = "Form6Center1";
            Form6Center1.Size = new Size(485, 166);
            Form6Center1.TabIndex = 11;
            // 
            // ShowText
            // 
            ShowText.AutoSize = true;
            ShowText.BackColor = SystemColors.ControlLight;
            ShowText.Cursor = Cursors.Hand;
            ShowText.Location = new Point(414, 81);
            ShowText.Name = "ShowText";
            ShowText.Size = new Size(23, 16);
            ShowText.TabIndex = 16;
            ShowText.Text = "—";
            ShowText.Click += ShowText_Click;
            // 
            // SetUserInfoButton
            // 
            SetUserInfoButton.BackColor = SystemColors.Info;
            SetUserInfoButton.Cursor = Cursors.Hand;
            SetUserInfoButton.Location = new Point(267, 123);
            SetUserInfoButton.Name = "SetUserInfoButton";
            SetUserInfoButton.Size = new Size(80, 29);
            SetUserInfoButton.TabIndex = 15;
            SetUserInfoButton.Text = "设置";
            SetUserInfoButton.UseVisualStyleBackColor = false;
            SetUserInfoButton.Click += SetUserInfoButton_Click;
            // 
            // buttonGet1
            // 
            buttonGet1.BackColor = SystemColors.ButtonFace;
            buttonGet1.Cursor = Cursors.Hand;
            buttonGet1.Location = new Point(140, 123);
            buttonGet1.Name = "buttonGet1";
            buttonGet1.Size = new Size(80, 29);
            buttonGet1.TabIndex = 14;
            buttonGet1.Text = "获取";
            buttonGet1.UseVisualStyleBackColor = false;
            buttonGet1.Click += buttonGet1_Click;
            // 
            // Form6
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(572, 495);
            Controls.Add(Form6Center1);
            Controls.Add(Form6Center);
            Controls.Add(label1);
            Controls.Add(LabelTitle);
            Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            Margin = new Padding(4);
            MaximizeBox = false;
            Name = "Form6";
            StartPosition = FormStartPosition.CenterParent;
            Text = "4G配置";
            FormClosing += Form6_FormClosing;
            Load += Form6_Load;
            ((System.ComponentModel.ISupportInitialize)IntervalTime).EndInit();
            Form6Center.ResumeLayout(false);
            Form6Center.PerformLayout();
            Form6Center1.ResumeLayout(false);
            Form6Center1.PerformLayout();
            ResumeLayout(false);
        }
        #endregion
    }
}
