/* Stand-in for the Windows uxtheme library, which Mono does not have. SetWindowTheme only gives
   native Windows controls the system theme; here there is nothing to theme, so it does nothing and
   returns S_OK (0). The build compiles it into libuxtheme.so beside the program and the tests. */
int SetWindowTheme(void *hWnd, const void *textSubAppName, const void *textSubIdList)
{
    return 0;
}
