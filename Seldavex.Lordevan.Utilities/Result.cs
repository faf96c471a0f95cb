/*
 * Represents an operation's outcome as a success flag with an optional exception, and Result<T>
 * adds a value. Implicit conversions let a method return a plain value, a bool or an exception and
 * have it wrapped. The static Ok and Error factories build the same shapes explicitly.
 * EnsureSuccess turns a failed result back into a thrown exception.
 */
using System;

namespace Seldavex.Lordevan.Utilities {
    public class Result<T> : Result {
        public T Value { get; private set; }

        public static implicit operator Result<T>(T value) {
            return new Result<T> {
                Success = true,
                Value = value
            };
        }

        public static implicit operator Result<T>(Exception exception) {
            return new Result<T> {
                Success = false,
                Exception = exception
            };
        }

        /// <summary>
        /// Generic over its own T0 so that the non-generic Result.Ok&lt;T&gt; can call it; the
        /// class's own T plays no part.
        /// </summary>
        internal static Result<T0> InternalOk<T0>(T0 value) {
            return new Result<T0> {
                Success = true,
                Exception = null,
                Value = value
            };
        }

        internal static Result<T> InternalError(Exception exception) {
            return new Result<T> {
                Success = false,
                Exception = exception,
                Value = default(T)
            };
        }
    }

    public class Result {
        public bool Success { get; protected set; }

        public Exception Exception { get; protected set; }

        public static Result Ok() {
            return new Result {
                Success = true,
                Exception = null
            };
        }

        public static Result<T> Ok<T>(T value) {
            return Result<T>.InternalOk(value);
        }

        public static Result Error(Exception exception) {
            return new Result {
                Success = false,
                Exception = exception
            };
        }

        public static Result<T> Error<T>(Exception exception) {
            return Result<T>.InternalError(exception);
        }

        /// <summary>
        /// Converting false leaves Exception null, so EnsureSuccess then throws the generic
        /// InvalidOperationException.
        /// </summary>
        public static implicit operator Result(bool success) {
            return new Result {Success = success};
        }

        public static implicit operator Result(Exception exception) => Error(exception);

        public void EnsureSuccess() {
            if (!Success) {
                throw Exception ?? new InvalidOperationException("The operation did not succeed.");
            }
        }
    }
}
