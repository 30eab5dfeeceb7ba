public delegate void ThreadWorkHandler(ThreadArgs threadArgs);
