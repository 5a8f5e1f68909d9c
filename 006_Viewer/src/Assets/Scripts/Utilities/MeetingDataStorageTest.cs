/*
 * Exercises the static MeetingDataStorage from the keyboard. T, Y and U each run one test that
 * writes and reads keys and logs the values and the entry count. The checks in Update are
 * independent, so several keys pressed in the same frame run their tests in T, Y, U order. Test3
 * only reads. Its output depends on whether Test1 and Test2 ran earlier and on what
 * MeetingDataStorage keeps between calls.
 */
using UnityEngine;

namespace CalraTo.Utilities
{
    public class MeetingDataStorageTest : MonoBehaviour
    {
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.T))
            {
                Test1();
            }
            if (Input.GetKeyDown(KeyCode.Y))
            {
                Test2();
            }
            if (Input.GetKeyDown(KeyCode.U))
            {
                Test3();
            }
            
        }

        void Test1()
        {
            Debug.LogError("Start test:");
            MeetingDataStorage.AddDataValue("a", 0);
            MeetingDataStorage.AddDataValue("b", "testvalue");
            // Writes "b" a second time with a float after a string. The logged value and Count
            // show what AddDataValue does with a duplicate key.
            MeetingDataStorage.AddDataValue("b", 1.45f);

            Debug.LogErrorFormat("Key: {0}, Value: {1}", "a",MeetingDataStorage.GetDataValue<int>("a"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "b", MeetingDataStorage.GetDataValueString("b"));
            // "c" is never added, so this line logs whatever GetDataValue returns for a missing
            // key.
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "c", MeetingDataStorage.GetDataValue<float>("c"));

            Debug.LogErrorFormat("Count: {0}", MeetingDataStorage.MeetingData.Count);
            Debug.LogError("Test completed.");
        }

        void Test2()
        {
            Debug.LogError("Start test2:");
            MeetingDataStorage.AddDataValue("d", 0);
            MeetingDataStorage.AddDataValue("e", "testvalue");
            MeetingDataStorage.AddDataValue("f", 1.45f);

            Debug.LogErrorFormat("Key: {0}, Value: {1}", "d", MeetingDataStorage.GetDataValue<int>("d"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "e", MeetingDataStorage.GetDataValueString("e"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "f", MeetingDataStorage.GetDataValue<float>("f"));
            // "g" is never written, which checks the missing-key result again after more entries
            // exist.
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "g", MeetingDataStorage.GetDataValue<float>("g"));

            Debug.LogErrorFormat("Count: {0}", MeetingDataStorage.MeetingData.Count);
            Debug.LogError("Test completed.");
        }

        void Test3()
        {
            // Adds nothing. Reads the keys from both earlier tests, including the never-written
            // "c".
            Debug.LogError("Start test3:");
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "a", MeetingDataStorage.GetDataValue<int>("a"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "b", MeetingDataStorage.GetDataValueString("b"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "c", MeetingDataStorage.GetDataValue<float>("c")); 
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "d", MeetingDataStorage.GetDataValue<int>("d"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "e", MeetingDataStorage.GetDataValueString("e"));
            Debug.LogErrorFormat("Key: {0}, Value: {1}", "f", MeetingDataStorage.GetDataValue<float>("f"));

            Debug.LogErrorFormat("Count: {0}", MeetingDataStorage.MeetingData.Count);
            Debug.LogError("Test completed.");
        }
    }
}
