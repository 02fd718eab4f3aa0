namespace EVNOLIO {
    public enum CheckPasswordResult {
        Sussess,
        PasswordError,
        Unknowncerterr,
        Unkownerr,
    }
}
