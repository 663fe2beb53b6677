namespace DorleVan.Builder.Models.Cad;

/// <summary>A 2D point or vector in drawing units.</summary>
public readonly struct Vec2
{
    public double X { get; }
    public double Y { get; }

    public Vec2(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double LengthSq => X * X + Y * Y;
    public double Length => Math.Sqrt(LengthSq);

    public double Dot(Vec2 other) => X * other.X + Y * other.Y;

    /// <summary>The z of the 3D cross product: positive when <paramref name="other"/> turns counter-clockwise
    /// from this vector, zero when they are parallel.</summary>
    public double Cross(Vec2 other) => X * other.Y - Y * other.X;

    public static Vec2 operator +(Vec2 a, Vec2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vec2 operator -(Vec2 a, Vec2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vec2 operator *(Vec2 v, double s) => new(v.X * s, v.Y * s);
}
