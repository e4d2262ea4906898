/*
 * Logs memory figures under the "memory" tag: native heap in use, an estimate of memory still
 * available, and how much of that estimate was consumed since the previous call and since the
 * first call. The three static fields carry this state between calls for the whole process.
 */
using System;
using Android.Util;
using Android.OS;

namespace AndroidAccessControl
{
    public static class MemoryManager
    {
        private static bool first=true;
        private static double lastavail=0.0;
        private static double initavail=0.0;

        public static void ShowMemoryStats()
        {
            ShowMemoryStats ("");
        }

        public static void ShowMemoryStats(string message)
        {
            Log.Info("memory", message + "----------------------------------------------------------------------------------------");
            double nativeUsage = Debug.NativeHeapAllocatedSize;
            // Dividing by 1048576 (1024 × 1024) reports megabytes.
            Log.Info("memory", "nativeUsage: " + (nativeUsage / 1048576.0).ToString());

            Double allocatedMemory = Java.Lang.Runtime.GetRuntime().TotalMemory();//Allocate Memory
            Double freeMemory = Java.Lang.Runtime.GetRuntime().FreeMemory();//free Memory from allocated memory
            Double presentMemory = (allocatedMemory - freeMemory);//Present memory in use
            Double presentNativeMemory = nativeUsage;
            Double totalMaxMemory = Java.Lang.Runtime.GetRuntime().MaxMemory();//max memory which can be allocated in jvm
            // Available memory is the runtime maximum minus managed memory in use minus the native
            // heap. Example: a maximum of 256 MB, a total of 64 MB with 16 MB free, and 40 MB
            // native gives 256 − 48 − 40 = 168 MB.
            Double availableMemory = (totalMaxMemory - presentMemory - presentNativeMemory);

            Log.Info("memory", "memoryAvailable: " + (availableMemory / 1048576.0).ToString());

            if (first)
            {
                initavail = availableMemory;
                first = false;
            }

            // lastavail stays 0 until the first call ends, so the since-last line is skipped on
            // that call.
            if (lastavail > 0)
            {
                Log.Info("memory", "consumed since last: " + ((lastavail - availableMemory)/1048576.0).ToString());
            }

            // On the first call this prints 0, since initavail was just set to the same value.
            Log.Info("memory", "consumed total: " + ((initavail - availableMemory)/1048576.0).ToString());
            lastavail = availableMemory;

            Log.Info("memory", "-----------------------------------------------------------------------------------------------");
        }
    }
}
