namespace util
{
	internal enum pipe_type
	{
		Server,
		Client
	}

	internal enum blocking_mode_t
	{
		Blocking,
		NoWait
	}
}
