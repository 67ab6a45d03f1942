/*
 * Published by Send_test_message_event to ask the user something; the running test waits until
 * User_response_ready is called.
 */
namespace Server.Events
{
    public class TestMessageEvent
    {
        public string Message;
        public string Image_path;
        public DialogsUserButton Ok_button;
        public DialogsUserButton Cancel_button;
    }
}
