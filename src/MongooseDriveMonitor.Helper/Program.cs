// The process exit code is the value HelperProgram.RunAsync returns.
return await HelperProgram.RunAsync(args);
