/*
 * Turns left mouse button activity into synthetic A key events through Win32 keybd_event, then
 * logs what Unity's own input reports for A.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace GeneralCtrller
{
    public class VirtualKeyBoard : MonoBehaviour
    {

        /// <summary>
        /// Win32 import, which resolves only on Windows.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        public static extern void Keybd_event(byte bvk, byte bScan, int dwFlags, int dwExtraInfo);
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // 65 is the virtual-key code for A, and flags 0 send a key-down.
                Keybd_event(65, 0, 0 | 0, 0);
            }
            if (Input.GetMouseButton(0))
            {
                // Flag 1 is the extended-key bit, so every frame the button is held sends another
                // key-down.
                Keybd_event(65, 0, 0 | 1 | 0, 0);
            }
            if (Input.GetMouseButtonUp(0))
            {
                // 0x0002 marks a key-up, which releases A.
                Keybd_event(65, 0, 0 | 0x0002, 0);
            }
            // These prints show in the console whether Unity sees A as pressed, held or released.
            if (Input.GetKeyDown(KeyCode.A))
            {
                print("Input.GetKeyDown(KeyCode.A)");
            }
            if (Input.GetKey(KeyCode.A))
            {
                print("Input.GetKey(KeyCode.A)");
            }
            if (Input.GetKeyUp(KeyCode.A))
            {
                print("Input.GetKeyUp(KeyCode.A)");
            }
        }
    }
}
