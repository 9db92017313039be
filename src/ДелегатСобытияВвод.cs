/// <summary>
/// The lines typed into ЭлементВвода, one array element a line.
/// </summary>
delegate void ДелегатСобытияВвод(params string[] строки);
