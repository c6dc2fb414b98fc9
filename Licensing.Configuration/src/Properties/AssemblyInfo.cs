using System.Runtime.InteropServices;

// The tool's identity: SingleInstance.GetGUID() names the single-instance mutex after it.
[assembly: Guid("6f1d2c84-3b7e-4e0a-9c55-2a8d41b7e903")]
