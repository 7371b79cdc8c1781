// Stand-in for the Unity engine (stubs/UnityEngine): rotations as quaternions.
using System;

namespace UnityEngine
{
    // Left-handed like Unity; Euler angles are applied about z, then x, then y.
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        private const double DegToRad = Math.PI / 180.0;
        private const double RadToDeg = 180.0 / Math.PI;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = AxisRotation(1, x);
            Quaternion qy = AxisRotation(2, y);
            Quaternion qz = AxisRotation(3, z);
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        // Rotation by the given degrees about the x (1), y (2) or z (3) axis.
        private static Quaternion AxisRotation(int axis, float degrees)
        {
            double half = degrees * DegToRad * 0.5;
            float s = (float)Math.Sin(half);
            float c = (float)Math.Cos(half);
            if (axis == 1)
            {
                return new Quaternion(s, 0f, 0f, c);
            }
            if (axis == 2)
            {
                return new Quaternion(0f, s, 0f, c);
            }
            return new Quaternion(0f, 0f, s, c);
        }

        // Degrees in [0, 360) such that Euler(result) gives this rotation again.
        public Vector3 eulerAngles
        {
            get
            {
                double n = Math.Sqrt((double)x * x + (double)y * y + (double)z * z + (double)w * w);
                if (n < 1e-12)
                {
                    return Vector3.zero;
                }
                double qx = x / n, qy = y / n, qz = z / n, qw = w / n;
                // Entries of the rotation matrix R = Ry * Rx * Rz.
                double m12 = 2.0 * (qy * qz - qx * qw);
                double sinPitch = Math.Clamp(-m12, -1.0, 1.0);
                double pitch = Math.Asin(sinPitch);
                double yaw;
                double roll;
                if (Math.Abs(sinPitch) < 0.999999)
                {
                    double m02 = 2.0 * (qx * qz + qy * qw);
                    double m22 = 1.0 - 2.0 * (qx * qx + qy * qy);
                    double m10 = 2.0 * (qx * qy + qz * qw);
                    double m11 = 1.0 - 2.0 * (qx * qx + qz * qz);
                    yaw = Math.Atan2(m02, m22);
                    roll = Math.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: only yaw and roll together are known, so roll is taken as 0.
                    double m20 = 2.0 * (qx * qz - qy * qw);
                    double m00 = 1.0 - 2.0 * (qy * qy + qz * qz);
                    yaw = Math.Atan2(-m20, m00);
                    roll = 0.0;
                }
                return new Vector3(WrapDegrees(pitch * RadToDeg), WrapDegrees(yaw * RadToDeg), WrapDegrees(roll * RadToDeg));
            }
        }

        private static float WrapDegrees(double degrees)
        {
            double d = degrees % 360.0;
            if (d < 0.0)
            {
                d += 360.0;
            }
            float f = (float)d;
            return f >= 360f || f == 0f ? 0f : f;
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        // Rotation whose forward (z) axis points along forward and whose up (y) axis is as close to
        // upwards as possible.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f)
            {
                // A zero forward gives identity silently here; Unity also returns identity but
                // logs that the look rotation viewing vector is zero.
                return identity;
            }
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-10f)
            {
                // Forward parallel to up (or up zero): keep the world right axis if possible.
                r = new Vector3(1f, 0f, 0f) - f * f.x;
                if (r.sqrMagnitude < 1e-6f)
                {
                    r = new Vector3(0f, 0f, -1f) - f * -f.z;
                }
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromAxes(r, u, f);
        }

        // Quaternion of the rotation matrix whose columns are the axes r, u and f.
        private static Quaternion FromAxes(Vector3 r, Vector3 u, Vector3 f)
        {
            double m00 = r.x, m10 = r.y, m20 = r.z;
            double m01 = u.x, m11 = u.y, m21 = u.z;
            double m02 = f.x, m12 = f.y, m22 = f.z;
            double trace = m00 + m11 + m22;
            double qx, qy, qz, qw;
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                qw = 0.25 * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                qw = (m21 - m12) / s;
                qx = 0.25 * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25 * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25 * s;
            }
            return Normalised(qx, qy, qz, qw);
        }

        // Unit quaternion in the direction of (qx, qy, qz, qw); identity when that is (nearly) zero.
        private static Quaternion Normalised(double qx, double qy, double qz, double qw)
        {
            double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            if (n < 1e-12)
            {
                return identity;
            }
            return new Quaternion((float)(qx / n), (float)(qy / n), (float)(qz / n), (float)(qw / n));
        }

        private static double Dot(Quaternion a, Quaternion b)
        {
            return (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z + (double)a.w * b.w;
        }

        // Spherical interpolation along the shorter arc, t clamped to 0..1.
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            double tt = Mathf.Clamp01(t);
            double cos = Dot(a, b);
            double sign = 1.0;
            if (cos < 0.0)
            {
                cos = -cos;
                sign = -1.0;
            }
            double wa;
            double wb;
            if (cos > 0.9995)
            {
                wa = 1.0 - tt;
                wb = tt;
            }
            else
            {
                double angle = Math.Acos(cos);
                double sin = Math.Sin(angle);
                wa = Math.Sin((1.0 - tt) * angle) / sin;
                wb = Math.Sin(tt * angle) / sin;
            }
            wb *= sign;
            return Normalised(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
        }

        // Linear interpolation along the shorter arc, t clamped to 0..1, normalised afterwards.
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            double tt = Mathf.Clamp01(t);
            double wa = 1.0 - tt;
            double wb = Dot(a, b) < 0.0 ? -tt : tt;
            return Normalised(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            double n = Dot(q, q);
            if (n < 1e-20)
            {
                return new Quaternion(-q.x, -q.y, -q.z, q.w);
            }
            return new Quaternion((float)(-q.x / n), (float)(-q.y / n), (float)(-q.z / n), (float)(q.w / n));
        }

        // Applies b first, then a.
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        // Rotates v; the all-zero default quaternion leaves v unchanged.
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        /// <summary>
        /// Compares the four components exactly, as Unity's Equals does; this stub defines no ==
        /// operator, which in Unity treats nearly equal rotations as equal.
        /// </summary>
        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }
    }
}
