/*
 * Mutable box around a value, with implicit conversions both ways and a ToString that returns an
 * empty string when the value is null.
 */
namespace DiverField.WpfClient.Services
{
    public class Ref<T>
    {
        public Ref() { }
        public Ref(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public override string ToString()
        {
            return Value?.ToString() ?? "";
        }
        public static implicit operator T(Ref<T> r)
        {
            return r.Value;
        }
        public static implicit operator Ref<T>(T value)
        {
            return new Ref<T>(value);
        }
    }
}
