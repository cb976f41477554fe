// Stand-in for the GlobalHotKey library (not available): system-wide hot keys through the Win32
// RegisterHotKey API, received by a hidden message window.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace GlobalHotKey
{
    public class HotKey
    {
        public HotKey(ModifierKeys modifierKeys, Key key)
        {
            ModifierKeys = modifierKeys;
            Key = key;
        }

        public ModifierKeys ModifierKeys { get; private set; }
        public Key Key { get; private set; }
    }

    public class HotKeyPressedEventArgs : EventArgs
    {
        public HotKeyPressedEventArgs(HotKey hotKey)
        {
            HotKey = hotKey;
        }

        public HotKey HotKey { get; private set; }
    }

    public class HotKeyProvider : IDisposable
    {
        private const int WM_HOTKEY = 0x0312;
        private readonly HwndSource window;
        private readonly Dictionary<int, HotKey> keys = new Dictionary<int, HotKey>();
        private int lastId;

        public event EventHandler<HotKeyPressedEventArgs> HotKeyPressed;

        public HotKeyProvider()
        {
            window = new HwndSource(new HwndSourceParameters("GlobalHotKey") { WindowStyle = 0 });
            window.AddHook(WndProc);
        }

        public void Register(ModifierKeys modifierKeys, Key key)
        {
            int id = ++lastId;
            if (!RegisterHotKey(window.Handle, id, (uint)modifierKeys, (uint)KeyInterop.VirtualKeyFromKey(key)))
            {
                throw new InvalidOperationException(string.Format("热键 {0} + {1} 已被占用", modifierKeys, key));
            }
            keys[id] = new HotKey(modifierKeys, key);
        }

        public void Unregister(ModifierKeys modifierKeys, Key key)
        {
            foreach (var pair in new List<KeyValuePair<int, HotKey>>(keys))
            {
                if (pair.Value.ModifierKeys == modifierKeys && pair.Value.Key == key)
                {
                    UnregisterHotKey(window.Handle, pair.Key);
                    keys.Remove(pair.Key);
                }
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            HotKey hotKey;
            if (msg == WM_HOTKEY && keys.TryGetValue(wParam.ToInt32(), out hotKey) && HotKeyPressed != null)
            {
                HotKeyPressed(this, new HotKeyPressedEventArgs(hotKey));
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            foreach (int id in keys.Keys)
            {
                UnregisterHotKey(window.Handle, id);
            }
            keys.Clear();
            window.Dispose();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
